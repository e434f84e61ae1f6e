/*
 * Browses for services of one type, optionally within one domain, and turns each browse reply into
 * a managed event. Start checks the type and opens the browse through IntDNSServiceBrowse, with
 * BrowseReplyCallback as the reply handler. It throws DNSServiceException if that call fails, and
 * otherwise calls SetupWatchSocket. Each reply either raises BrowseError with its error code, or
 * decodes the name, type and domain as UTF-8 and raises BrowseResult with an add flag taken from
 * the reply flags.
 */
using System;
using System.Net.Sockets;

namespace BranoMex.SDK.ZeroConf
{
	internal class BrowseNetService : NetService
	{
		#region Fields
		private string fResolveType;
		private string fResolveDomain;
		private DNSServiceBrowseReply fBrowseReplyCallback;
		#endregion

		#region Constructors
		public BrowseNetService(string domain, string type)
		{
			fResolveDomain = domain;
			fResolveType = type;
		}
		#endregion

		#region Protected delegates
		private void BrowseReplyCallback(
		   IntPtr sdRef,
		   DNSServiceFlags flags,
		   uint interfaceIndex,
		   DNSServiceErrorType errorCode,
		   IntPtr serviceName,
		   IntPtr regtype,
		   IntPtr replyDomain,
		   IntPtr context)
		{
			if ( errorCode != DNSServiceErrorType.kDNSServiceErr_NoError )
			{
				// On an error reply the name, type and domain pointers are never read, and
				// subscribers get only the code.
				NetServiceReplyDelegate reg = BrowseError;
				if ( reg != null ) {
					reg(this, errorCode);
				}
				return;
			}
			NetServiceBrowseDelegate _event = BrowseResult;
			if ( _event != null ) {
				string name  = UTF8Marshaler.GetNativeUTF8String(serviceName);
				string type = UTF8Marshaler.GetNativeUTF8String(regtype);
				string domain = UTF8Marshaler.GetNativeUTF8String(replyDomain);
				// add is true whenever the kDNSServiceFlagsAdd bit (0x2) is set, whatever other
				// bits come with it: flags 0x3 gives true and 0x1 gives false.
				_event(this, !(((uint)flags & (uint)DNSServiceFlags.kDNSServiceFlagsAdd) == 0), name, type, domain);
			}
		}
		#endregion

		#region Public properties
		public string ResolveType
		{
			get { return fResolveType; }
		}

		public string ResolveDomain
		{
			get { return fResolveDomain; }
		}

		#endregion

		#region Overrides
		public override void Start()
		{
			base.Start();
			Stop();
			// The delegate is held in a field so it stays referenced while the browse can still
			// call it; Stop clears it.
			fBrowseReplyCallback = BrowseReplyCallback;
			if(fResolveType == null) {
				throw new ArgumentException("Service type can't be null");
			}
			DNSServiceErrorType res = mDNSImports.Imports.IntDNSServiceBrowse(out _dnsServicePointer, 0, 0, fResolveType, fResolveDomain, fBrowseReplyCallback, IntPtr.Zero);
			if ( res != DNSServiceErrorType.kDNSServiceErr_NoError ) {
				throw new DNSServiceException("DNSServiceBrowse", res);
			}
			SetupWatchSocket();
		}

		public override void Stop()
		{
			base.Stop();
			fBrowseReplyCallback = null;
		}
		#endregion

		#region Public events
		public event NetServiceReplyDelegate BrowseError;
		public event NetServiceBrowseDelegate BrowseResult;
		#endregion
	}
}
