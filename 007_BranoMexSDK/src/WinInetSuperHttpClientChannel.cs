/*
 * Gives a SuperHttpClientChannel whose work is done by a WinInetSuperHttpChannelWorker that the
 * default constructor creates.
 */
using System.Drawing;
using System.ComponentModel;

namespace BranoMex.SDK {
    [ToolboxBitmap(typeof(ClientChannel),"Glyphs.SuperHttpClientChannel.bmp")]
    [ClientChannel]
    public class WinInetSuperHttpClientChannel : SuperHttpClientChannel {
        public WinInetSuperHttpClientChannel() : base(new WinInetSuperHttpChannelWorker()) {
        }

        /// <summary>
        /// Chains to the default constructor, which creates the worker, before joining the designer
        /// container.
        /// </summary>
        public WinInetSuperHttpClientChannel(IContainer container) : this() {
            container.Add(this);
        }

        public override object Clone() {
            // Gets a new worker of its own, then copies this channel's properties onto it.
            var result = new WinInetSuperHttpClientChannel();
            result.CopyProperties(this);
            return result;
        }
    }
}
