/*
 * Declares the delegate shapes for managed NetService events and the DNSServiceErrorType codes
 * that the native calls and reply callbacks report.
 */
using System;
using System.Net.Sockets;
using mDNSImports;

namespace BranoMex.SDK.ZeroConf
{
	/// <summary>
	/// add is true when the browse reply carried kDNSServiceFlagsAdd; name, type and domain arrive
	/// already decoded from UTF-8.
	/// </summary>
	internal delegate void NetServiceBrowseDelegate
		(
			NetService service,
			bool add,
			string name,
			string type,
			string domain
		);

	internal delegate void NetServiceReplyDelegate
		(
			NetService service,
			DNSServiceErrorType error
		);

	/// <summary>
	/// As raised by ResolveNetService, port is already in host byte order, and addresses is null
	/// when the host name lookup failed.
	/// </summary>
	internal delegate void NetServiceResolveDelegate
		(
			NetService caller,
			string fullDomainName,
			string hostTarget,
			int port,
			byte[] txtRecord,
			System.Net.IPAddress[] addresses
		);

	internal delegate void ZeroConfErrorDelegate
		(Exception ex);
	internal delegate void ZeroConfSuccessDelegate();

	/// <summary>
	/// kDNSServiceErr_NoError is the only value the code treats as success; any other value becomes
	/// an exception, an error event or a return value.
	/// </summary>
	public enum DNSServiceErrorType : int
	{
		kDNSServiceErr_NoError = 0,
		kDNSServiceErr_Timeout = -1,
		kDNSServiceErr_Unknown = -65537,
		kDNSServiceErr_NoSuchName = -65538,
		kDNSServiceErr_NoMemory = -65539,
		kDNSServiceErr_BadParam = -65540,
		kDNSServiceErr_BadReference = -65541,
		kDNSServiceErr_BadState = -65542,
		kDNSServiceErr_BadFlags = -65543,
		kDNSServiceErr_Unsupported = -65544,
		kDNSServiceErr_NotInitialized = -65545,
		kDNSServiceErr_AlreadyRegistered = -65547,
		kDNSServiceErr_NameConflict = -65548,
		kDNSServiceErr_Invalid = -65549,
		kDNSServiceErr_Firewall = -65550,
		kDNSServiceErr_Incompatible = -65551,
		kDNSServiceErr_BadInterfaceIndex = -65552,
		kDNSServiceErr_Refused = -65553,
		kDNSServiceErr_NoSuchRecord = -65554,
		kDNSServiceErr_NoAuth = -65555,
		kDNSServiceErr_NoSuchKey = -65556,
		kDNSServiceErr_NATTraversal = -65557,
		kDNSServiceErr_DoubleNAT = -65558,
		kDNSServiceErr_BadTime = -65559
	};
}
