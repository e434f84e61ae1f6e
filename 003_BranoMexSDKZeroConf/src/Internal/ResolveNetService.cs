/*
 * Resolves one named DNS-SD service instance to its full name, host, port, TXT record and IP
 * addresses, either through events or by blocking. Resolve starts the native resolve and the base
 * class's socket watcher. Each reply then either raises ResolveError, or looks up the host's
 * addresses asynchronously and raises ResolveResult. BlockResolve instead collects one reply into
 * locals through a closure and waits on the socket for up to the given time. It then stops the
 * service and looks the host up synchronously before returning an error code.
 */
using System;
using System.Net;

namespace BranoMex.SDK.ZeroConf.Internal
{
	public sealed class ResolveNetService : NetService
	{
		public event NetServiceResolveDelegate ResolveResult;
		public event NetServiceReplyDelegate   ResolveError;

		DNSServiceResolveReply fResolveReplyCallback;

		string fDomain;
		string fType;
		string fName;


		public ResolveNetService(string domain, string type, string name)
		{
			fDomain = domain;
			fType = type;
			fName = name;
		}

		public string ResolveDomain
		{
			get {return fDomain;}
		}

		public string ResolveType
		{
			get { return fType;}
		}

		public string ResolveName
		{
			get { return fName; }
		}

		public void Resolve()
		{
			Stop();
			// The field holds the callback so it stays reachable while the native resolve can call
			// it.
			fResolveReplyCallback = new DNSServiceResolveReply(ResolveReply);
			DNSServiceErrorType err = mDNSImports.Imports.IntDNSServiceResolve(out fsdRef, 0, 0, fName, fType, fDomain, fResolveReplyCallback, IntPtr.Zero);
			if (err != DNSServiceErrorType.kDNSServiceErr_NoError)
			{
				throw new DNSServiceException("DNSServiceResolve", err);
			}

			SetupWatchSocket();
		}

		public DNSServiceErrorType BlockResolve(TimeSpan seconds, out string fullDomainName, out string hostTarget, out int port, out byte[] txtRecord, out IPAddress[] addresses)
		{
			Stop();

			string    lFullname     = null;
			string    lHostTarget   = null;
			int       lPort         = 0;
			byte[]    lText         = null;
			DNSServiceErrorType lErr = DNSServiceErrorType.kDNSServiceErr_NoError;

			// The closure writes the captured locals, which the method reads only after the wait
			// returns; an error reply just records its code.
			fResolveReplyCallback = delegate(IntPtr dmsdRef, DNSServiceFlags flags, uint interfaceIndex, DNSServiceErrorType errorCode, IntPtr fullname, IntPtr targetHost, ushort targetPort, ushort txtLength, byte[] txt, IntPtr context)
			{
				  if (errorCode != DNSServiceErrorType.kDNSServiceErr_NoError)
				  {
					  lErr = errorCode;
					  return;
				  }
				  lFullname     = UTF8Marshaler.GetNativeUTF8String(fullname);
				  lHostTarget   = UTF8Marshaler.GetNativeUTF8String(targetHost);
				  // targetPort arrives in network byte order: on a little-endian host, 0x5000
				  // becomes 80.
				  lPort         = (ushort)IPAddress.NetworkToHostOrder((short)targetPort);
				  lText         = txt;
				  
			};

			DNSServiceErrorType err = mDNSImports.Imports.IntDNSServiceResolve(out fsdRef, 0, 0, fName, fType, fDomain, fResolveReplyCallback, IntPtr.Zero);
			if (err != DNSServiceErrorType.kDNSServiceErr_NoError)
			{
				base.Stop();
				fullDomainName = null;
				hostTarget     = null;
				port           = 0;
				txtRecord      = null;
				addresses      = null;
				return err;
			}
			// A false result from the wait is reported as kDNSServiceErr_Timeout with every out
			// value cleared.
			if (!BlockWatchSocket(seconds))
			{
				base.Stop();
				fullDomainName = null;
				hostTarget     = null;
				port           = 0;
				txtRecord      = null;
				addresses      = null;
				return DNSServiceErrorType.kDNSServiceErr_Timeout;
			}
			if (lErr != DNSServiceErrorType.kDNSServiceErr_NoError)
			{
				base.Stop();
				fullDomainName = null;
				hostTarget     = null;
				port           = 0;
				txtRecord      = null;
				addresses      = null;
				return lErr;
			}

			// Every exit after the native call runs base.Stop first; this one does so before the
			// host lookup, which may throw.
			base.Stop();
			IPHostEntry entry = null;
			try
			{
				entry = Dns.GetHostEntry(lHostTarget);
			}
			catch (System.Net.Sockets.SocketException)
			{
				// If the lookup fails and the host ends in ".local.", the 7-character suffix is
				// cut and the lookup retried, so "printer.local." becomes "printer". An exception
				// from the retry propagates, and any other name rethrows the first exception.
				if (lHostTarget.EndsWith(".local."))
				{
					lHostTarget = lHostTarget.Substring(0, lHostTarget.Length-7);
					entry = Dns.GetHostEntry(lHostTarget);
				}
				if (entry == null)
				{
					throw ;
				}
			}

			fullDomainName = lFullname;
			hostTarget     = lHostTarget;
			port           = lPort;
			txtRecord      = lText;
			addresses      = entry.AddressList;
			return DNSServiceErrorType.kDNSServiceErr_NoError;
		}

		public override void Stop()
		{
			base.Stop();
			fResolveReplyCallback = null;
		}

		private void ResolveReply(IntPtr sdRef, DNSServiceFlags flags, uint interfaceIndex, DNSServiceErrorType errorCode,
			IntPtr fullname, IntPtr hosttarget, ushort port, ushort txtLen, byte[] txtRecord, IntPtr context)
		{
			if (errorCode != DNSServiceErrorType.kDNSServiceErr_NoError)
			{
				if (ResolveError != null)
				{
					ResolveError(this, errorCode);
				}
				return;
			}

			string  lFullname     = UTF8Marshaler.GetNativeUTF8String(fullname);
			string  lHostTarget   = UTF8Marshaler.GetNativeUTF8String(hosttarget);
			IAsyncResult res = null;
			
			// A failed address lookup is caught and reported as null addresses rather than as an
			// error event.
			res = Dns.BeginGetHostEntry(lHostTarget, delegate(IAsyncResult ar)
			{
				IPHostEntry entry;
				try
				{
					entry = Dns.EndGetHostEntry(ar);
				}
				catch
				{
					entry = null;
				}

				if (ResolveResult != null)
				{
					ResolveResult(this, lFullname, lHostTarget, (ushort)IPAddress.NetworkToHostOrder((short)port), txtRecord, entry == null ? null : entry.AddressList);
				}
			}, null);
		}

	}
}
