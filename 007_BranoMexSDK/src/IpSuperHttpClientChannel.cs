/*
 * Provides a superhttp/superhttps client channel whose transport work is done by an
 * IpSuperHttpChannelWorker passed to the base class in the constructor. Proxy and SSL settings are
 * read from that worker. Clone builds a fresh channel and copies the user agent, proxy and SSL
 * settings into it.
 */
using System;
using BranoMex.InternetPack;
using BranoMex.SDK.Http;
using BranoMex.SDK.SuperHttp;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel.Design;

namespace BranoMex.SDK {
    [ClientChannel, ChannelProtocol("superhttp"), ChannelProtocol("superhttps"), ToolboxBitmap(typeof(ClientChannel), "Glyphs.SuperHttpClientChannel.bmp")]
    public class IpSuperHttpClientChannel : SuperHttpClientChannel, ISecureConnectionChannel {

        public IpSuperHttpClientChannel()
            : base(new IpSuperHttpChannelWorker()) {
        }

        /// <summary>
        /// Chains to the default constructor so the worker exists, then registers the channel with
        /// the given container.
        /// </summary>
        public IpSuperHttpClientChannel(IContainer container)
            : this() {
            container.Add(this);
        }

        /// <summary>
        /// The cast relies on Worker being the IpSuperHttpChannelWorker supplied in the
        /// constructor.
        /// </summary>
        [Browsable(true), Category("Http Proxy settings")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public HttpProxySettings ProxySettings { get { return ((IpSuperHttpChannelWorker)Worker).ProxySettings; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("Security")]
        public SslConnectionFactory SslOptions { get { return ((IpSuperHttpChannelWorker)Worker).SslOptions; } }

        #region Cloning and property copying

        public override object Clone() {
            IpSuperHttpClientChannel dest = new IpSuperHttpClientChannel();
            dest.CopyProperties(this);
            return dest;
        }

        /// <summary>
        /// Throws ArgumentException when the source is not this channel type, rather than failing
        /// on a null reference.
        /// </summary>
        override protected void CopyProperties(ClientChannel source) {
            base.CopyProperties(source);
            IpSuperHttpClientChannel src = (source as IpSuperHttpClientChannel);
            if (src == null) {
                throw new ArgumentException("Incorrect type of the source channel", "source");
            }
            UserAgent = src.UserAgent;

            // Both settings objects are read-only, so their contents are copied into this
            // channel's worker.
            ProxySettings.CopyProperties(src.ProxySettings);
            SslOptions.CopyProperties(src.SslOptions);

        } 
        #endregion

    }

}
