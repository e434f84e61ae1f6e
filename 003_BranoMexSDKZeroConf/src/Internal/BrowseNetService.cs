/*
 * Starts a DNS-SD browse for one service type in a domain and turns each native browse reply into
 * a .NET event. Start registers a managed callback with the native browse call and hands the
 * returned reference to the base class's socket watcher. Each reply either raises BrowseError with
 * its error code, or decodes the UTF-8 name, type and domain and raises BrowseResult.
 */
using System;

namespace BranoMex.SDK.ZeroConf.Internal
{
	public class BrowseNetService : NetService
	{
		string fResolveType;
		string fResolveDomain;
		DNSServiceBrowseReply fBrowseReplyCallback;

		public event NetServiceReplyDelegate         BrowseError;
		public event NetServiceBrowseDelegate        BrowseResult;

		public BrowseNetService(string domain, string type)
		{
			fResolveDomain = domain;
			fResolveType = type;
		}

		public string ResolveType
		{
			get { return fResolveType; }
		}

		public string ResolveDomain
		{
			get { return fResolveDomain; }
		}

		public override void Start()
		{
			base.Start();
			Stop();

			// The delegate is kept in a field so it stays reachable while native code may still
			// call it; Stop clears it.
			fBrowseReplyCallback = new DNSServiceBrowseReply(IntBrowseReply);

			if (fResolveType == null)
			{
				throw new ArgumentException("Service type can't be null");
			}

			DNSServiceErrorType err = mDNSImports.Imports.IntDNSServiceBrowse(out fsdRef, 0, 0, fResolveType, fResolveDomain, fBrowseReplyCallback, IntPtr.Zero);
			if (err != DNSServiceErrorType.kDNSServiceErr_NoError)
				throw new DNSServiceException("DNSServiceBrowse", err);

			SetupWatchSocket();
		}

		public override void Stop()
		{
			base.Stop();
			fBrowseReplyCallback = null;
		}

		private void IntBrowseReply(IntPtr sdRef, DNSServiceFlags flags, uint interfaceIndex, DNSServiceErrorType errorCode,
			IntPtr serviceName, IntPtr regtype, IntPtr replyDomain, IntPtr context)
		{
			if (errorCode != DNSServiceErrorType.kDNSServiceErr_NoError)
			{
				if (BrowseError != null)
				{
					BrowseError(this, errorCode);
				}
				return;
			}


			string  BrowseName = UTF8Marshaler.GetNativeUTF8String(serviceName);
			string  BrowseType = UTF8Marshaler.GetNativeUTF8String(regtype);
			string  BrowseDomain = UTF8Marshaler.GetNativeUTF8String(replyDomain);

			if (BrowseResult != null)
			{
				// With the add flag set the service has appeared; with it cleared the service has
				// gone away.
				BrowseResult(this, (flags & DNSServiceFlags.kDNSServiceFlagsAdd) != 0, BrowseName, BrowseType, BrowseDomain);
			}
		}
	}
}
