/*
 * Declares the callback signatures for browse, domain enumeration, register and resolve replies.
 * Strings arrive as raw pointers, which the NetService handlers decode with UTF8Marshaler.
 */
using System;
using System.Runtime.InteropServices;

namespace BranoMex.SDK.ZeroConf
{
	internal delegate void DNSServiceBrowseReply
		(
		 IntPtr sdRef,
		 DNSServiceFlags flags,
		 uint interfaceIndex,
		 DNSServiceErrorType errorCode,
		 IntPtr serviceName,
		 IntPtr regtype,
		 IntPtr replyDomain,
		 IntPtr context
		 );

	internal delegate void DNSServiceDomainEnumReply
		(
		 IntPtr sdRef,
		 DNSServiceFlags flags,
		 uint interfaceIndex,
		 DNSServiceErrorType errorCode,
		 IntPtr replyDomain,
		 IntPtr context
		);

	internal delegate void DNSServiceRegisterReply
		(
			IntPtr sdRef,
			DNSServiceFlags flags,
			DNSServiceErrorType errorCode,
			IntPtr name,
			IntPtr regtype,
			IntPtr domain,
			IntPtr context
		);

	/// <summary>
	/// The txtRecord length comes from the parameter at zero-based index 7, txtLen, so the
	/// marshaled array holds exactly txtLen bytes.
	/// </summary>
	internal delegate void DNSServiceResolveReply
		   (
			IntPtr sdRef,
			DNSServiceFlags flags,
			uint interfaceIndex,
			DNSServiceErrorType errorCode,
			IntPtr fullname,
			IntPtr hosttarget,
			ushort port,
			ushort txtLen,
			[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 7)]
			byte[] txtRecord,
			IntPtr context
		   );
}
