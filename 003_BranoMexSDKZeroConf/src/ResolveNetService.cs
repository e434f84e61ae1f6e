/*
 * Resolves one named service instance to its host, port, TXT record and IP addresses, either
 * asynchronously through events or synchronously through BlockResolve. Both paths stop any earlier
 * operation and start IntDNSServiceResolve, with the reply delegate kept in fResolveReplyCallback.
 * If that call fails, they throw or return its error. Resolve relies on SetupWatchSocket and
 * ResolveReply, which looks the host up with Dns.BeginGetHostEntry before raising ResolveResult.
 * BlockResolve swaps in a local reply handler, waits on the watch socket itself and then does a
 * blocking Dns.GetHostEntry.
 */
using System;
using System.Net;
using System.Net.Sockets;


namespace BranoMex.SDK.ZeroConf
{
	internal sealed class ResolveNetService : NetService
	{
		#region Fields
		private NetServiceResolveDelegate fResolveResult;
		private NetServiceReplyDelegate fResolveError;
		private DNSServiceResolveReply fResolveReplyCallback;
		private readonly string fDomain;
		private readonly string fType;
		private readonly string fName;
		#endregion

		#region Public events
		/// <summary>
		/// The explicit accessors keep the handlers in fResolveResult, which ResolveReply reads
		/// directly.
		/// </summary>
		public event NetServiceResolveDelegate ResolveResult
		{
			add
			{
				fResolveResult = Delegate.Combine(fResolveResult, value)
					as NetServiceResolveDelegate;
			}
			remove
			{
				fResolveResult = Delegate.Remove(fResolveResult, value)
					as NetServiceResolveDelegate;
			}
		}

		public event NetServiceReplyDelegate ResolveError
		{
			add
			{
				fResolveError = Delegate.Combine(fResolveError, value)
					as NetServiceReplyDelegate;
			}
			remove
			{
				fResolveError = Delegate.Remove(fResolveError, value)
					as NetServiceReplyDelegate;
			}
		}

		#endregion

		#region Constructors
		public ResolveNetService(string domain, string type, string name)
		{
			fDomain = domain;
			fType = type;
			fName = name;
		}
		#endregion

		#region Public properties
		public string ResolveDomain
		{
			get { return fDomain; }
		}

		public string ResolveType
		{
			get { return fType; }
		}

		public string ResolveName
		{
			get { return fName; }
		}
		#endregion

		#region Public methods
		public void Resolve()
		{
			Stop();
			fResolveReplyCallback = ResolveReply;
			DNSServiceErrorType res = mDNSImports.Imports.IntDNSServiceResolve(out _dnsServicePointer, 
				0, 0, fName, fType, fDomain, fResolveReplyCallback, IntPtr.Zero);
			if (res != DNSServiceErrorType.kDNSServiceErr_NoError)
			{
				throw new DNSServiceException("DNSServiceResolve", res);
			}
			SetupWatchSocket();
		}

		public DNSServiceErrorType BlockResolve(TimeSpan timeout,
			out string fullDomainName, out string hostTarget, out int port,
			out byte[] txtRecord, out IPAddress[] addresses)
		{
			string lFullname = null;
			string lHostTarget = null;
			int lPort = 0;
			byte[] lText = null;
			DNSServiceErrorType lError = DNSServiceErrorType.kDNSServiceErr_NoError;
			// Writes the reply into the enclosing locals, and the wait loop below sees it through
			// lHostTarget and lError.
			void LocalResolveReply(IntPtr sdRef,
			  DNSServiceFlags flags,
			  uint interfaceIndex,
			  DNSServiceErrorType errorCode,
			  IntPtr fullname,
			  IntPtr targetHost,
			  ushort targetPort,
			  ushort txtLength,
			  byte[] txt,
			  IntPtr context)
			{
				lError = errorCode;
				lFullname = UTF8Marshaler.GetNativeUTF8String(fullname);
				lHostTarget = UTF8Marshaler.GetNativeUTF8String(targetHost);
				// The port arrives in network byte order and is swapped back, so 0x901F read on a
				// little-endian host gives 8080.
				lPort = (ushort)IPAddress.NetworkToHostOrder((short)targetPort);
				lText = txt;
			}
			Stop();
			lFullname = null;
			lHostTarget = null;
			lPort = 0;
			lText = null;
			fResolveReplyCallback = LocalResolveReply;
			DNSServiceErrorType res = mDNSImports.Imports.IntDNSServiceResolve(out _dnsServicePointer, 
				0, 0, fName, fType, fDomain, fResolveReplyCallback, IntPtr.Zero);
			if ( res != DNSServiceErrorType.kDNSServiceErr_NoError ) {
				// If the resolve cannot be started, every out value is null or zero and the native
				// error code is returned.
				base.Stop();
				fullDomainName = null;
				hostTarget = null;
				port = 0;
				txtRecord = null;
				addresses = null;
				return res;
			}
			// Timeout gives kDNSServiceErr_Timeout and leaves the host unresolved. A processed
			// message need not be the resolve reply, so the wait goes on until the reply came.
			DateTime deadline = DateTime.UtcNow + timeout;
			TimeSpan currTimeout = timeout;
			while (lHostTarget == null && lError == DNSServiceErrorType.kDNSServiceErr_NoError)
			{
				// BlockWatchSocket gets only the time left before the deadline, so several wakeups
				// still total at most the original timeout. With 5 s, for example, a wakeup after
				// 2 s leaves about 3 s for the next wait.
				if (currTimeout <= TimeSpan.Zero || !BlockWatchSocket(currTimeout))
				{
					base.Stop();
					fullDomainName = null;
					hostTarget = null;
					port = 0;
					txtRecord = null;
					addresses = null;
					return DNSServiceErrorType.kDNSServiceErr_Timeout;
				}
				currTimeout = deadline - DateTime.UtcNow;
			}
			// The resolve is stopped before the name lookup, and an error reply returns its code
			// with every out value cleared.
			base.Stop();
			if (lError != DNSServiceErrorType.kDNSServiceErr_NoError)
			{
				fullDomainName = null;
				hostTarget = null;
				port = 0;
				txtRecord = null;
				addresses = null;
				return lError;
			}
			IPHostEntry entry = null;
			try
			{
				entry = Dns.GetHostEntry(lHostTarget);
			}
			catch (SocketException)
			{
				// Only a SocketException leads to the retry, and only for names ending in
				// ".local.": those seven characters are cut, so "printer.local." is looked up as
				// "printer". Otherwise the first exception is rethrown, and an exception from the
				// retry itself propagates.
				if (lHostTarget.EndsWith(".local."))
				{
					// On non-Apple Zeroconf there is a ".local" tail that we have to
					// remove for the name resolution.
					lHostTarget = lHostTarget.Substring(0, lHostTarget.Length - 7);
					entry = Dns.GetHostEntry(lHostTarget);
				}
				if (entry == null)
				{
					throw;
				}
			}
			fullDomainName = lFullname;
			hostTarget = lHostTarget;
			port = lPort;
			txtRecord = lText;
			addresses = entry.AddressList;
			return DNSServiceErrorType.kDNSServiceErr_NoError;
		}

		public override void Stop()
		{
			base.Stop();
			fResolveReplyCallback = null;
		}
		#endregion

		#region Private delegates
		private void ResolveReply(
		  IntPtr sdRef,
		  DNSServiceFlags flags,
		  uint interfaceIndex,
		  DNSServiceErrorType errorCode,
		  IntPtr fullname,
		  IntPtr hosttarget,
		  ushort port,
		  ushort txtLen,
		  byte[] txtRecord,
		  IntPtr context)
		{
			if ( errorCode != DNSServiceErrorType.kDNSServiceErr_NoError ) {
				NetServiceReplyDelegate _event = fResolveError;
				if ( _event != null) {
					_event(this, errorCode);
				}
				return;
			}
			string _fullDomainName = UTF8Marshaler.GetNativeUTF8String(fullname);
			string _hostTarget = UTF8Marshaler.GetNativeUTF8String(hosttarget);
			// The pointers are decoded here, inside the reply, and the lookup completion captures
			// these locals for later use.
			ushort _port = port;
			byte[] _txtRecord = txtRecord;
			AsyncCallback dnsCallback = ar =>
			{
				IPHostEntry hostEntry;
				try
				{
					hostEntry = Dns.EndGetHostEntry(ar);
				}
				catch (Exception)
				{
					// A failed host lookup still raises ResolveResult, with null addresses, rather
					// than an error event.
					hostEntry = null;
				}
				NetServiceResolveDelegate _localEvent = fResolveResult;
				if (_localEvent != null)
				{
					_localEvent(this, _fullDomainName, _hostTarget,
						(ushort)IPAddress.NetworkToHostOrder((short)_port), _txtRecord,
						hostEntry == null ? null : hostEntry.AddressList);
				}
			};
			Dns.BeginGetHostEntry(_hostTarget, dnsCallback, null);
		}
		#endregion
	}
}
