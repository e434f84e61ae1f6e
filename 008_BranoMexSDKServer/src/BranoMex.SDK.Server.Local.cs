/*
 * Sends requests to a server in the same process: the request stream goes to an ILocalDispatch,
 * whose returned stream is read into the response message. If no server is set, a
 * LocalServerChannel is created on first dispatch and kept for later calls.
 */
using System.IO;
using BranoMex.SDK;
using BranoMex.SDK.Server;

namespace BranoMex.SDK.Server {
	[System.ComponentModel.DefaultProperty("Server")]
	[System.Drawing.ToolboxBitmap(typeof(ClientChannel), "Glyphs.LocalClientChannel.bmp")]
	public class LocalClientChannel : ClientChannel, IMultiThreadAwareChannel {

		private ILocalDispatch fServer;

		public LocalClientChannel() : base() {
		}

		[System.ComponentModel.Category("Channel")]
		public ILocalDispatch Server { get { return fServer; } set { fServer = value; } }
		
		public override object Clone() {
			LocalClientChannel result = new LocalClientChannel();
			result.CopyProperties(this);
			return result;
		}

		protected override void CopyProperties(ClientChannel source) {
			base.CopyProperties(source);
			
			LocalClientChannel src = (LocalClientChannel)source;
			this.fServer = src.fServer;
		}

		readonly object _syncRoot = new object();

		protected override void CheckChannelStatus() {
			
		}

		protected override void IntDispatch(Stream request, IMessage response) {

			if (fServer == null)
			{
				lock (this._syncRoot)
				{
					// Checked again under the lock so two threads that both saw null don't each
					// create a server.
					if (fServer == null)
					{
						fServer = new LocalServerChannel();
					}
				}
			}

			var rawResponse = fServer.Dispatch(request);
			response.InitializeRead(this);
			response.ReadFromStream(rawResponse);
		}

	}
}
