/*
 * Publishes one service instance (name, type, domain, port and optional TXT record) and reports
 * the outcome through RegisterReply. Publish stops any earlier registration and passes the fields
 * to IntDNSServiceRegister, with InternalRegisterReply as the reply handler. It throws
 * DNSServiceException if the call itself fails, and then calls SetupWatchSocket. Later replies
 * reach RegisterReply with their error code unchanged, whether they succeed or not.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace BranoMex.SDK.ZeroConf
{
	internal sealed class RegisterNetService : NetService
	{
		#region Fields
		/// <summary>
		/// Holds the reply delegate so it stays referenced while a registration is active; Stop
		/// clears it.
		/// </summary>
		private DNSServiceRegisterReply fRegisterReplyCallback;
		private readonly string fDomain;
		private readonly string fType;
		private readonly string fName;
		private readonly int fPort;
		private byte[] fTXTRecordData;
		#endregion

		#region Constructors
		public RegisterNetService(string domain, string type, string name, int port)
		{
			fDomain = domain;
			fType = type;
			fName = name;
			fPort = port;
		}
		#endregion

		#region Private delegates
		private void InternalRegisterReply(
			IntPtr sdRef,
			DNSServiceFlags flags,
			DNSServiceErrorType errorCode,
			IntPtr intName,
			IntPtr intRegtype,
			IntPtr intDomain,
			IntPtr context)
		{
			NetServiceReplyDelegate reg = RegisterReply;
			if (reg != null)
			{
				reg(this, errorCode);
			}
		}
		#endregion

		#region Public properties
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
		/// <summary>
		/// Publish reads this value, so a change takes effect at the next Publish; null is passed
		/// on with a length of 0.
		/// </summary>
		public byte[] TXTRecordData
		{
			get
			{
				return fTXTRecordData;
			}
			set
			{
				fTXTRecordData = value;
			}
		}
		#endregion

		#region Overrides
		public override void Stop()
		{
			base.Stop();
			fRegisterReplyCallback = null;
		}
		#endregion

		#region Public methods
		public void Publish()
		{
			Stop();
			if (fRegisterReplyCallback == null)
			{
				fRegisterReplyCallback = InternalRegisterReply;
			}
			ushort txtLen = (ushort)((TXTRecordData == null) ? 0 : TXTRecordData.Length);
			// The port is sent in network byte order, so 8080 (0x1F90) becomes 0x901F on a
			// little-endian host.
			ushort port = (ushort)IPAddress.HostToNetworkOrder((short)fPort);
			DNSServiceErrorType res = mDNSImports.Imports.
				IntDNSServiceRegister(out _dnsServicePointer, 0, 0, fName, fType, fDomain, 
					null, port, txtLen, TXTRecordData, fRegisterReplyCallback, IntPtr.Zero);
			if (res != DNSServiceErrorType.kDNSServiceErr_NoError)
			{
				throw new DNSServiceException("DNSServiceRegister", res);
			}
			SetupWatchSocket();
		}
		#endregion

		#region Public events
		public event NetServiceReplyDelegate RegisterReply;
		#endregion
	}
}
