/*
 * Sends requests to a server over a named pipe, prefixing each message with its 4-byte length and
 * reading back a length-prefixed reply. A new pipe connection is opened for each dispatch and each
 * RODL request, and disposed when that call ends. NetworkByteOrder chooses whether length headers
 * use big-endian or BinHelpers' plain Int32 conversion, so it must match the server. Server and
 * Path are taken from the target Uri's host and user info.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Native;
using BranoMex.SDK.Types;
using BranoMex.SDK.Rodl;

namespace BranoMex.SDK
{
	[ChannelProtocol("namedpipe")]
	[System.Drawing.ToolboxBitmap(typeof(ClientChannel), "Glyphs.NamedPipeClientChannel.bmp")]
	[ClientChannel]
	public class NamedPipeClientChannel : ClientChannel, IRodlAccess
	{
		private const string DEFAULT_SERVER = ".";
		private const string DEFAULT_PATH = "DefaultServer";
		private const bool DEFAULT_NETWORKBYTEORDER = true;

		private string fServer;
		private string fPath;
		private bool fNetworkByteOrder;

		public NamedPipeClientChannel()
		{
			fServer = DEFAULT_SERVER;
			fPath = DEFAULT_PATH;
			fNetworkByteOrder = DEFAULT_NETWORKBYTEORDER;
		}

		#region Public Properties (others from base)

		[Category("Channel")]
		[DefaultValue(DEFAULT_SERVER)]
		public string Server
		{
			get { return fServer; }
			set { fServer = value; }
		}

		[DefaultValue(DEFAULT_PATH)]
		[Category("Channel")]
		public string Path
		{
			get { return fPath; }
			set { fPath = value; }
		}

		[Category("Channel")]
		[DefaultValue(DEFAULT_NETWORKBYTEORDER)]
		public bool NetworkByteOrder
		{
			get { return fNetworkByteOrder; }
			set { fNetworkByteOrder = value; }
		}

		public override Uri TargetUri
		{
			get { return base.TargetUri; }
			set
			{
				if (value != null)
				{
					// "localhost" maps to ".", which targets the local machine; any other host is
					// used as given.
					fServer = value.Host == "localhost" ? "." : value.Host;
					fPath = value.UserInfo;
				}
				// A null Uri still reaches the base setter but leaves Server and Path unchanged.
				base.TargetUri = value;
			}
		}

		#endregion


		public override Object Clone()
		{
			NamedPipeClientChannel result = new NamedPipeClientChannel();
			result.CopyProperties(this);
			return result;
		}

		protected override void CopyProperties(ClientChannel source)
		{
			base.CopyProperties(source);
			NamedPipeClientChannel nsource = (NamedPipeClientChannel)source;
			fServer = nsource.fServer;
			fPath = nsource.fPath;
			fNetworkByteOrder = nsource.fNetworkByteOrder;
		}

		protected override void IntDispatch(Stream request, IMessage response)
		{
			var conn = NativePipeImplementation.GetServices().Connect(fServer, fPath);
			try
			{
				TriggerBeforeSendStream(ref request);

				byte[] buffer = new byte[4];
				if (fNetworkByteOrder)
					BinHelpers.Int32ToBigEndianBuffer((int)request.Length, buffer);
				else
					BinHelpers.Int32ToBuffer((int)request.Length, buffer);
				conn.Write(buffer, 0, 4);
				// The request is rewound so the whole stream is copied, wherever the before-send
				// handlers left its position.
				request.Position = 0;
				request.CopyStreamToStream(conn);

				// Get number of bytes in response message
				try
				{
					conn.Read(buffer, 0, 4);
				}
				catch (IOException)
				{
					throw;
				}

				// The reply is buffered fully in memory, rewound, and always passed through the
				// after-receive handlers before the message reads it.
				Stream st = new Binary();
				response.InitializeRead(this);
				try
				{
					conn.CopyStreamToStream(st,
											fNetworkByteOrder ?
												BinHelpers.Int32FromBigEndianBuffer(buffer) :
												BinHelpers.Int32FromBuffer(buffer));
				}
				catch (IOException)
				{
					throw;
				}

				st.Position = 0;
				TriggerAfterReceiveStream(ref st);
				response.ReadFromStream(st);
			}
			finally
			{
				conn?.Dispose();
			}
		}


		Rodl.RodlLibrary IRodlAccess.RetrieveRodl()
		{
			using (var conn = NativePipeImplementation.GetServices().Connect(fServer, fPath))
			{
				byte[] buffer = new byte[4];
				if (fNetworkByteOrder)
					BinHelpers.Int32ToBigEndianBuffer(4, buffer);
				else
					BinHelpers.Int32ToBuffer(4, buffer);
				conn.Write(buffer, 0, 4);
				// The header value 4 is followed by four zero bytes as the request body; the same
				// buffer then receives the RODL length.
				buffer = BitConverter.GetBytes(0);
				conn.Write(buffer, 0, 4);

				// Get number of bytes in RODL
				conn.Read(buffer, 0, 4);
				Stream st = new Binary();
				conn.CopyStreamToStream(st,
											fNetworkByteOrder ?
												BinHelpers.Int32FromBigEndianBuffer(buffer) :
												BinHelpers.Int32FromBuffer(buffer));
				st.Seek(0, SeekOrigin.Begin);
				return new RodlLibrary(st);
			}
		}
	}
}
