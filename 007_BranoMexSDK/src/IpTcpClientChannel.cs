/*
 * Sends a request stream over TCP, or over SSL when the scheme is "tcps", and reads back a reply.
 * Each message in either direction is a 4-byte big-endian length followed by the payload. Host,
 * port and scheme are kept in step with TargetUri, so setting the Uri or the Port and Hostname
 * properties updates the others. IntDispatch sends the request, resends it once if the connection
 * drops, then hands the reply to the response message. With KeepAlive, the connection from one
 * dispatch is kept for the next, and Dispose releases it along with the TcpClient.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Rodl;
using BranoMex.InternetPack;

namespace BranoMex.SDK
{
	[ChannelProtocol("tcps")]
	[ChannelProtocol("tcp")]
	[System.Drawing.ToolboxBitmap(typeof(ClientChannel), "Glyphs.IpTcpClientChannel.bmp")]
	[ClientChannel]
	public class IpTcpClientChannel : IpClientChannel, IRodlAccess, ISecureConnectionChannel
	{
		private const int DEFAULT_PORT = 8090;
		private const string DEFAULT_HOSTNAME = "localhost";
		private const int DEFAULT_TIMEOUT = 60;

		private TcpClient _tcpClient;
		private int fPort;
		private string fHostname;
		private int fTimeout;
		private bool fTimeoutEnabled;
		private bool fKeepAlive;
		private Connection fCurrentConnection;

		public IpTcpClientChannel()
		{
			_tcpClient = new TcpClient();
			// The base setter is used here, so the override's SSL handling is skipped; the fields
			// below are set by hand to match this Uri.
			base.TargetUri = BuildTargetUri("tcp", DEFAULT_HOSTNAME, DEFAULT_PORT, "bin");
			fPort = DEFAULT_PORT;
			fHostname = DEFAULT_HOSTNAME;
			fTimeout = DEFAULT_TIMEOUT;
			fTimeoutEnabled = true;
			UseConnectionPooling = true;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public TcpClient TcpClient				{ get { return _tcpClient; } }

		[Category("Security")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public SslConnectionFactory SslOptions { get { return TcpClient.SslOptions; } }


		#region Public Properties (others from base)

		[Category("Channel")]
		[DefaultValue(DEFAULT_PORT)]
		public int Port
		{
			get { return fPort; }
			set
			{
				fPort = value;
				// Only the port changes in the rebuilt Uri; scheme, host and path are carried
				// over, so a "tcps" Uri stays secure.
				base.TargetUri = BuildTargetUri(TargetUri.Scheme, TargetUri.Host, value, TargetUri.AbsolutePath);
			}
		}

		[Category("Channel")]
		[DefaultValue(DEFAULT_HOSTNAME)]
		public string Hostname
		{
			get { return fHostname; }
			set
			{
				fHostname = value;
				base.TargetUri = BuildTargetUri(TargetUri.Scheme, value, TargetUri.Port, TargetUri.AbsolutePath);
			}
		}
		
		[DefaultValue(DEFAULT_TIMEOUT)]
		[Category("Channel")]
		public int Timeout
		{
			get { return fTimeout; }
			set { fTimeout = value; }
		}
		
		[Category("Channel")]
		[DefaultValue(true)]
		public bool TimeoutEnabled
		{
			get { return fTimeoutEnabled; }
			set { fTimeoutEnabled = value; }
		}

		[Category("Channel")]
		[DefaultValue(true)]
		public bool UseConnectionPooling
		{
			get { return TcpClient.UseConnectionPooling; }
			set { TcpClient.UseConnectionPooling = value; }
		}

		[DefaultValue(false)]
		[Category("Channel")]
		public bool KeepAlive
		{
			get { return fKeepAlive; }
			set { fKeepAlive = value; }
		}

		[Category("Channel")]
		public override Uri TargetUri
		{
			get { return base.TargetUri; }
			set
			{
			    base.TargetUri = value;

				fHostname = value.Host;
				int port = value.Port;
				fPort = (port <= 0 ? DEFAULT_PORT : port);

				// The comparison is exact and case-sensitive, so only the "tcps" scheme enables
				// SSL; the SSL target name follows the host.
				SslOptions.Enabled = (value.Scheme == "tcps");
				SslOptions.TargetHostName = value.Host;
			}
		}

		#endregion


		public override Object Clone()
		{
			IpTcpClientChannel result = new IpTcpClientChannel();
			result.CopyProperties(this);
			return result;
		}

		protected override void CopyProperties(ClientChannel source)
		{
			base.CopyProperties(source);
			// The cast throws InvalidCastException if source is a different channel type.
			IpTcpClientChannel tcpsource = (IpTcpClientChannel)source;
			fKeepAlive = tcpsource.fKeepAlive;
			fTimeout = tcpsource.fTimeout;
			fTimeoutEnabled = tcpsource.fTimeoutEnabled;
			UseConnectionPooling = tcpsource.UseConnectionPooling;
			SslOptions.CopyProperties(tcpsource.SslOptions);
		}

		protected override void CheckChannelStatus()
		{
			// only check when pooling is not used
			if (!UseConnectionPooling)
				base.CheckChannelStatus();
		}

		protected override void IntDispatch(Stream request, IMessage response)
		{
			Connection cn;

			// A connection kept by a KeepAlive dispatch is used once and cleared here, so a
			// failure below cannot leave that same connection stored.
			if (fCurrentConnection != null)
			{
				cn = fCurrentConnection;
				fCurrentConnection = null;
			}
			else
				cn = TcpClient.Connect(Hostname, Port);

			HookUpConnectionEvents(cn);
			try
			{
				cn.TimeoutEnabled = fTimeoutEnabled;
				cn.Timeout = fTimeout;

				// This buffer first holds the outgoing length and is later reused for the reply
				// length; for a 300-byte request it holds 00 00 01 2C, and the transfer start
				// reports 304 bytes.
				byte[] buffer = new byte[4];
				TriggerBeforeSendStream(ref request);
				// The length is read after the before-send handlers, which may replace the stream,
				// so the header matches what is actually sent.
				int length = (int)request.Length;
				BinHelpers.Int32ToBigEndianBuffer(length, buffer);
				try
				{
					cn.Send(buffer, 0, 4);
					TriggerOnTransferStart(TransferDirection.Send, length + 4);
					cn.SendFromStream(request, length);
					TriggerOnTransferEnd(TransferDirection.Send);

					// Fewer than 4 header bytes means the peer closed; TimedOut records whether a
					// timeout caused it, which decides whether the handler below retries.
					int i = cn.Receive(buffer, 0, 4);
					if (i != 4)
						throw new ConnectionClosedException(cn.TimedOut);
				}
				catch (ConnectionClosedException ex)
				{
					if (cn.Connected)
						cn.Close();
					
					// only retry when the error was not triggered by a Timeout
					if (!ex.Timeout)
					{
						// A close not caused by a timeout is retried exactly once on a new
						// connection; the rewind resends the request from its start, and a second
						// short header is rethrown.
						request.Position = 0;
						cn = TcpClient.Connect(Hostname, Port);
						cn.Send(buffer, 0, 4);
						TriggerOnTransferStart(TransferDirection.Send, length + 4);
						cn.SendFromStream(request, length);
						TriggerOnTransferEnd(TransferDirection.Send);
						int i = cn.Receive(buffer, 0, 4);
						if (i != 4) throw;
					}
					else
						throw;
				}
				catch (System.Net.Sockets.SocketException)
				{
					// server dropped keep alive connection? try again
					if (cn.Connected)
						cn.Close();
					// A socket error gets the same single resend on a new connection, whatever its
					// cause, but a short header here raises a fresh exception.
					request.Position = 0;
					cn = TcpClient.Connect(Hostname, Port);
					cn.Send(buffer, 0, 4);
					TriggerOnTransferStart(TransferDirection.Send, length + 4);
					cn.SendFromStream(request, length);
					TriggerOnTransferEnd(TransferDirection.Send);
					int i = cn.Receive(buffer, 0, 4);
					if (i != 4) throw new ConnectionClosedException("Connection closed unexpectedly.");
				}

				length = BinHelpers.Int32FromBigEndianBuffer(buffer);
				Stream st = new BoundIncomingStream(cn, length);
				try
				{
					cn.ResetStatistics();
					TriggerOnTransferStart(TransferDirection.Receive, length);
					try
					{
						response.InitializeRead(this);
						// When an after-receive handler is registered, the whole reply is first
						// copied into memory so the handler can inspect or replace it before the
						// message reads it.
						if (HasAfterReceiveStream)
						{
							var ms = st.CopyStreamToStream(length);
							TriggerAfterReceiveStream(ref ms);
							response.ReadFromStream(ms);
						}
						else
							response.ReadFromStream(st);
					}
					finally
					{
						TriggerOnTransferEnd(TransferDirection.Receive);
					}
				}
				finally
				{
					st?.Dispose();
				}
			}
			finally
			{
				UnhookConnectionEvents(cn);
				// The connection is kept only with KeepAlive and only while still connected;
				// otherwise it is disposed, including when an exception is propagating.
				if (fKeepAlive && cn.Connected)
					fCurrentConnection = cn;
				else
					cn.Dispose();
			}
		}

		/// <summary>
		/// Fetches the RODL on its own connection, which is always disposed afterwards and never
		/// kept for KeepAlive.
		/// </summary>
		Rodl.RodlLibrary IRodlAccess.RetrieveRodl()
		{
			Connection cn = TcpClient.Connect(Hostname, Port);
			try
			{
				HookUpConnectionEvents(cn);
				try
				{
					cn.TimeoutEnabled = fTimeoutEnabled;
					cn.Timeout = fTimeout;
					// A length header of 4 followed by four ASCII bytes, 8 bytes in all.
					var rodlEnquiry = new byte[] { 0, 0, 0, 4, (byte)'R', (byte)'O', (byte)'D', (byte)'L' };
					TriggerOnTransferStart(TransferDirection.Send, 4);
					cn.Send(rodlEnquiry, 0, rodlEnquiry.Length);

					TriggerOnTransferEnd(TransferDirection.Send);

					byte[] buffer = new byte[4];
					int i = cn.Receive(buffer, 0, 4);
					if (i != 4)
						throw new ConnectionClosedException();

					// The reply body is copied fully into memory before the library is built from
					// it.
					int length = BinHelpers.Int32FromBigEndianBuffer(buffer);
					Stream st = new BoundIncomingStream(cn, length);
					try
					{
						cn.ResetStatistics();
						TriggerOnTransferStart(TransferDirection.Receive, length);
						try
						{
							var ms = st.CopyStreamToStream(length);
							return new Rodl.RodlLibrary(ms);
						}
						finally
						{
							TriggerOnTransferEnd(TransferDirection.Receive);
						}
					}				
					finally
					{
						st?.Dispose();
					}
				}
				finally
				{
					UnhookConnectionEvents(cn);
				}
			}
			finally
			{
				cn?.Dispose();
			}
		}

		/// <summary>
		/// Both the kept connection and the TcpClient are disposed and set to null, so a second
		/// Dispose skips them.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (fCurrentConnection != null)
				{
					fCurrentConnection.Dispose();
					fCurrentConnection = null;
				}

				if (TcpClient != null)
				{
					TcpClient.Dispose();
					_tcpClient = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
