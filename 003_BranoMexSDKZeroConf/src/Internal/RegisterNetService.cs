/*
 * Advertises one named service of a given type, domain and port through DNS-SD registration.
 * Publish stops any earlier registration, creates the reply callback, and calls the native
 * register with the optional TXT record. It then starts the base class's socket watcher. The
 * native reply is passed on through RegisterReply with its error code only.
 */
using System;
using System.Net;

namespace BranoMex.SDK.ZeroConf.Internal
{
	public sealed class RegisterNetService : NetService, IDisposable
	{
		DNSServiceRegisterReply fRegisterReplyCallback;

		string  fDomain;
		string  fType;
		string  fName;
		int    fPort;
		byte[]  fTXTRecordData;

		public RegisterNetService(string domain, string type, string name, int port)
		{
			fDomain = domain;
			fType = type;
			fName = name;
			fPort = port;
		}

		public string RegisterDomain
		{
			get { return fDomain; }
		}

		public string RegisterType
		{
			get { return fType; }
		}

		public string RegisterName
		{
			get { return fName; }
		}

		public int RegisterPort
		{
			get { return fPort; }
		}

		public byte[] TXTRecordData
		{
			get { return fTXTRecordData; }
			set { fTXTRecordData = value; }
		}

		public override void Stop()
		{
			base.Stop();
			fRegisterReplyCallback = null;
		}

		public void Publish()
		{
			Stop();
			if (fRegisterReplyCallback == null)
			{
				fRegisterReplyCallback = new DNSServiceRegisterReply(IntRegisterReply);
			}

			DNSServiceErrorType err;

			// A null TXT record is sent with length 0.
			ushort TXTRecLen = (ushort)( TXTRecordData != null ? TXTRecordData.Length : 0 );
			// The port goes out in network byte order: on a little-endian host, 80 (0x0050)
			// becomes 0x5000.
			ushort PortNumber = (ushort)IPAddress.HostToNetworkOrder((short)fPort); // swap around

			// The host argument is null, so no explicit target host is given.
			err = mDNSImports.Imports.IntDNSServiceRegister(out fsdRef, 0, 0, fName, fType, fDomain, null, PortNumber, TXTRecLen, TXTRecordData, fRegisterReplyCallback, IntPtr.Zero);
			if (err != DNSServiceErrorType.kDNSServiceErr_NoError)
			{
				throw new ZeroConf.Internal.DNSServiceException("DNSServiceRegister", err);
			}
			SetupWatchSocket();
		}

		public event NetServiceReplyDelegate RegisterReply;

		void IntRegisterReply(IntPtr sdRef, DNSServiceFlags flags, DNSServiceErrorType errorCode,
									IntPtr intName, IntPtr intRegtype, IntPtr intDomain, IntPtr context)
		{
			if (RegisterReply != null)
			{
				RegisterReply(this, errorCode);
			}
		}


	}
}
