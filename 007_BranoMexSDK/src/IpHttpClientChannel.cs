/*
 * Implements a client channel that sends each serialized request message as an HTTP POST to
 * TargetUrl through one HttpClient owned by the channel, then reads the reply back into the
 * response message. Most public settings, including user agent, keep-alive, pooling, timeout,
 * credentials, proxy and SSL, pass straight through to that HttpClient, so cloning a channel means
 * copying those values across. Custom headers set through the channel's IHttpRequest.Header view
 * are kept in a dictionary created on first use and replayed onto every outgoing request. A nested
 * request class carries per-call authentication values and exposes its own headers, so the message
 * can adjust the request before dispatch. The channel can also fetch its interface description
 * with a GET to the rodl path resolved against the target URI.
 */
using System;
using System.IO;
using System.ComponentModel.Design;
using System.Drawing;
using System.ComponentModel;
using System.Net;

using BranoMex.SDK.Rodl;
using BranoMex.InternetPack;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Http;

namespace BranoMex.SDK
{
    /// <summary>
    /// Registered for both the http and https schemes. It also acts as an IHttpRequest view of
    /// itself, reporting POST, the target URL and the client's credentials.
    /// </summary>
    [ClientChannel, ChannelProtocol("http"), ChannelProtocol("https"), ToolboxBitmap(typeof(ClientChannel), "Glyphs.IpHttpClientChannel.bmp")]
    public class IpHttpClientChannel : IpClientChannel, IHttpClientChannel
                                     , IRodlAccess, ISecureConnectionChannel
    {
        #region Constants

        /// <summary>
        /// The constants feed both the constructor and the DefaultValue attributes, so the designer
        /// only serializes values that differ from them.
        /// </summary>
        const string DEFAULT_USER_AGENT = "Remoting SDK for .NET Client";
        const string DEFAULT_TARGET_URL = "http://localhost:8099/bin";
        const int DEFAULT_TIMEOUT = 60;

        #endregion

        #region Ctors/Dtors

        public IpHttpClientChannel()
            : base()
        {
            TargetUrl = DEFAULT_TARGET_URL;

            _httpClient = new BranoMex.SDK.Http.HttpClient();
            _httpClient.UserAgent = DEFAULT_USER_AGENT;
            _httpClient.KeepAlive = true;
            _httpClient.Timeout = DEFAULT_TIMEOUT;
            // This goes through the property, which forwards to HttpClient, so it has to come
            // after the client is created on the lines above.
            UseConnectionPooling = true;
        }

        #endregion

        #region IHttpRequest

        /// <summary>
        /// At channel level there is no content type or query string, so these IHttpRequest members
        /// return null.
        /// </summary>
        string IHttpRequest.ContentType
        {
            get { return null; }
        }

        string IHttpRequest.GetQueryString(string value)
        {
            return null;
        }

        string IHttpRequest.QueryString
        {
            get { return null; }
        }

        /// <summary>
        /// The dictionary is created on first access and stays null otherwise; Clone copies it and
        /// IntDispatch replays its entries onto each request.
        /// </summary>
        IHttpHeader IHttpRequest.Header
        {
            get
            {
                // ip-version supports additional custom HTTP headers, so there is a special HttpHeader class
                if (fHttpHeader == null)
                    fHttpHeader = new HttpHeaderDictionary();
                return fHttpHeader;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// This and the following settings hold no state of their own; they read and write the
        /// matching HttpClient member.
        /// </summary>
        [Category("Channel"), DefaultValue(DEFAULT_USER_AGENT)]
        public string UserAgent
        {
            get { return HttpClient.UserAgent; }
            set { HttpClient.UserAgent = value; }
        }

        [Category("Channel"), DefaultValue(true)]
        public bool KeepAlive
        {
            get { return HttpClient.KeepAlive; }
            set { HttpClient.KeepAlive = value; }
        }

        [Category("Channel"), DefaultValue(true)]
        public bool UseConnectionPooling
        {
            get { return HttpClient.UseConnectionPooling; }
            set { HttpClient.UseConnectionPooling = value; }
        }

        [Category("Channel"), DefaultValue(DEFAULT_TIMEOUT)]
        public int Timeout
        {
            get { return HttpClient.Timeout; }
            set { HttpClient.Timeout = value; }
        }

        [Category("Channel"), DefaultValue(true)]
        public bool TimeoutEnabled
        {
            get { return HttpClient.TimeoutEnabled; }
            set { HttpClient.TimeoutEnabled = value; }
        }

        /// <summary>
        /// Hidden from designer serialization because its settings are already written out through
        /// the individual pass-through properties.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public BranoMex.SDK.Http.HttpClient HttpClient
        {
            get { return _httpClient; }
        }

        [Category("Basic authentication")]
        public string UserName
        {
            get { return HttpClient.UserName; }
            set { HttpClient.UserName = value; }
        }

        [Category("Basic authentication")]
        public string Password
        {
            get { return HttpClient.Password; }
            set { HttpClient.Password = value; }
        }

        [Category("Bearer authentication")]
        public string Bearer
        {
            get { return HttpClient.Bearer; }
            set { HttpClient.Bearer = value; }
        }

        /// <summary>
        /// Read-only, with Content serialization, so the designer writes the nested object's
        /// properties instead of assigning a new object.
        /// </summary>
        [Browsable(true), Category("Http Proxy settings")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public HttpProxySettings ProxySettings { get { return HttpClient.ProxySettings; } }

        [Category("Security"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SslConnectionFactory SslOptions { get { return HttpClient.SslOptions; } }

    

        #endregion
        #region Cloning and property copying
        /// <summary>
        /// The new instance starts with constructor defaults that CopyProperties then overwrites.
        /// The header dictionary is cloned so the two channels do not share one mutable set of
        /// custom headers.
        /// </summary>
        public override object Clone()
        {
            IpHttpClientChannel dest = new IpHttpClientChannel();
            dest.CopyProperties(this);
            // Clone Http Headers
            if (fHttpHeader != null)
                dest.fHttpHeader = (HttpHeaderDictionary)fHttpHeader.Clone();
            return dest;
        }


        /// <summary>
        /// The source must be an IpHttpClientChannel or the cast throws. Custom headers are copied
        /// in Clone.
        /// </summary>
        override protected void CopyProperties(ClientChannel source)
        {
            // The base copies its own state first, and the HTTP-specific values below are layered
            // on top.
            base.CopyProperties(source);

            IpHttpClientChannel src = (IpHttpClientChannel)source;

            TargetUrl = src.TargetUrl;

            UserAgent = src.UserAgent;
            KeepAlive = src.KeepAlive;
            UseConnectionPooling = src.UseConnectionPooling;
            Timeout = src.Timeout;
            TimeoutEnabled = src.TimeoutEnabled;
            UserName = src.UserName;
            Password = src.Password;
            Bearer = src.Bearer;
            // ProxySettings and SslOptions have no setters, so their contents are copied into the
            // existing objects owned by this channel's HttpClient.
            ProxySettings.CopyProperties(src.ProxySettings);
            SslOptions.CopyProperties(src.SslOptions);
        }
        #endregion
        #region Protected overrides

        /// <summary>
        /// With pooling on, the base status check is skipped entirely; it runs only when
        /// UseConnectionPooling is false.
        /// </summary>
        protected override void CheckChannelStatus()
        {
            if (!UseConnectionPooling)
                base.CheckChannelStatus();
        }

        /// <summary>
        /// Wraps the stream in a POST, sends it, and feeds the reply into the message. Before-send
        /// and after-receive hooks, transfer events and the message's Initialize/Finalize calls are
        /// placed around that exchange.
        /// </summary>
        protected override void IntDispatch(Stream request, IMessage response)
        {
            // Notify enytire runtime
            TriggerBeforeSendStream(ref request);

            // Credentials are copied from HttpClient onto this request; authentication is flagged
            // only when UserName is non-empty.
            IpHttpClientRequest httpRequest = new IpHttpClientRequest();
            ((IHttpRequest)httpRequest).UsesAuthentication = !String.IsNullOrEmpty(HttpClient.UserName);
            ((IHttpRequest)httpRequest).AuthUsername = HttpClient.UserName;
            ((IHttpRequest)httpRequest).AuthPassword = HttpClient.Password;
            
            httpRequest.Url.Parse(TargetUrl);
            httpRequest.RequestType = BranoMex.SDK.Http.RequestType.Post;
            // The content type comes from the response message, so the server sees the format that
            // message uses.
            httpRequest.Header.ContentType = response.ContentType;

            // The stream may have been written or replaced by the before-send handlers, so it is
            // rewound to send the whole body.
            request.Seek(0, SeekOrigin.Begin);
            httpRequest.ContentStream = request;
            // The caller owns the request stream, so the HTTP request is told not to close it.
            httpRequest.CloseStream = false;
            httpRequest.KeepAlive = HttpClient.KeepAlive;

            // Add custom headers to the request
            if (fHttpHeader != null)
            {
                // Every stored custom header is set on this request just before the message's own
                // InitializeRequest runs.
                foreach (string key in fHttpHeader.Keys)
                    httpRequest.Header.SetHeaderValue(key, fHttpHeader[key]);
            }

            // Notify the message that the request is about to be sent/ or intialized
            response.InitializeRequest(httpRequest);

            // The request's transfer events are re-raised as the channel's own events through the
            // private handlers below.
            httpRequest.OnTransferStart += HandleOnTransferStart;
            httpRequest.OnTransferEnd += HandleOnTransferEnd;
            httpRequest.OnTransferProgress += HandleOnTransferProgress;

            // The using block disposes the response even when reading it throws.
            using (HttpClientResponse httpResponse = HttpClient.TryDispatch(httpRequest))
            {
                // Connection events are hooked only for the lifetime of this response and unhooked
                // in the finally block below.
                HookUpConnectionEvents(httpResponse.DataConnection);

                try
                {
                    // Read stream response
                    Stream respStream;
                    // A chunked reply has no declared length, so -1 is reported as the total, and
                    // its body is read from ContentBytes in memory.
                    if (httpResponse.Chunked)
                    {
                        TriggerOnTransferStart(TransferDirection.Receive, -1);
                        // The memory stream is created non-writable over the received bytes.
                        respStream = new MemoryStream(httpResponse.ContentBytes, false);

                        try
                        {
                            // Let the message know we're reading
                            response.InitializeRead(this);

                            // Notify the entire runtime
                            TriggerAfterReceiveStream(ref respStream);

                            // Read the response
                            response.ReadFromStream(respStream);
                        }
                        finally
                        {
                            TriggerOnTransferEnd(TransferDirection.Receive);
                        }
                    }
                    else
                    {
                        TriggerOnTransferStart(TransferDirection.Receive, httpResponse.ContentLength);
                        try
                        {
                            // Let the message know we're reading
                            response.InitializeRead(this);

                            // The body is buffered only when after-receive handlers exist, because
                            // they may swap the stream. Without them the message reads the network
                            // stream directly.
                            if (HasAfterReceiveStream)
                            {
                                // Copy response to memory stream
                                respStream = BranoMex.SDK.Helpers.StreamHelpers.CopyStreamToStream(httpResponse.ContentStream, httpResponse.ContentLength);

                                // Notify the entire runtime
                                TriggerAfterReceiveStream(ref respStream);

                                // read the response
                                response.ReadFromStream(respStream);
                            }
                            else
                            {
                                response.ReadFromStream(httpResponse.ContentStream);
                            }
                        }
                        finally
                        {
                            TriggerOnTransferEnd(TransferDirection.Receive);
                        }

                    }
                }
                finally
                {
                    // This runs even when reading fails, so handlers are always detached and the
                    // message always gets FinalizeRequest.
                    UnhookConnectionEvents(httpResponse.DataConnection);

                    // Notify the message that was sent
                    response.FinalizeRequest(httpRequest);
                }
            }
        }


        #region IRodlAccess

        RodlLibrary IRodlAccess.RetrieveRodl()
        {
            if (String.IsNullOrEmpty(TargetUrl))
                return null;

            HttpClientRequest httpRequest = new HttpClientRequest();
            httpRequest.Url.Parse(new Uri(TargetUri, "rodl").ToString());
            httpRequest.RequestType = BranoMex.SDK.Http.RequestType.Get;
            // This one-off GET is sent without keep-alive, unlike the dispatch requests.
            httpRequest.KeepAlive = false;

            using (HttpClientResponse httpResponse = HttpClient.TryDispatch(httpRequest))
            {
                if (httpResponse.HttpCode != HttpStatusCode.OK)
                    throw new HttpException(httpResponse);

                // The whole body is loaded into memory and parsed as the library description.
                return new RodlLibrary(new MemoryStream(httpResponse.ContentBytes));
            }
        }

        #endregion


        #endregion
    
        /// <summary>
        /// Forwards an event from the per-call request to the channel's own transfer events.
        /// </summary>
        private void HandleOnTransferStart(object sender, TransferStartEventArgs e)
        {
            TriggerOnTransferStart(e.TransferDirection, e.Total);
        }

        private void HandleOnTransferEnd(object sender, TransferEndEventArgs e)
        {
            TriggerOnTransferEnd(e.TransferDirection);
        }

        private void HandleOnTransferProgress(object sender, TransferProgressEventArgs e)
        {
            TriggerOnTransferProgress(e.TransferDirection, e.Current);
        }

        /// <summary>
        /// This stays null until the IHttpRequest.Header getter is first used.
        /// </summary>
        private HttpHeaderDictionary fHttpHeader = null;


        private readonly BranoMex.SDK.Http.HttpClient _httpClient;

        /// <summary>
        /// When disposing explicitly, any exchange still running on the shared HttpClient is
        /// aborted before base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                HttpClient.Abort();

            base.Dispose(disposing);
        }

        #region IHttpRequest

        /// <summary>
        /// POST matches the request type that IntDispatch always uses.
        /// </summary>
        string IHttpRequest.Method
        {
            get { return "POST"; }
        }

        string IHttpRequest.TargetUrl
        {
            get { return TargetUrl; }
            set { TargetUrl = value; }
        }

        /// <summary>
        /// The getter is derived from UserName being non-empty.
        /// </summary>
        bool IHttpRequest.UsesAuthentication
        {
            get { return !String.IsNullOrEmpty(HttpClient.UserName); }
            set {}
        }

        string IHttpRequest.AuthUsername
        {
            get { return HttpClient.UserName; }
            set { HttpClient.UserName = value; }
        }

        string IHttpRequest.AuthPassword
        {
            get { return HttpClient.Password; }
            set { HttpClient.Password = value; }
        }

        #endregion

        #region Private helper class

        /// <summary>
        /// A per-call request that is also its own IHttpHeader, so the message sees and edits the
        /// real outgoing headers through IHttpRequest.Header.
        /// </summary>
        private class IpHttpClientRequest : Http.HttpClientRequest, IHttpRequest, IHttpHeader
        {
            public IpHttpClientRequest()
            {
            }

            #region IHttpRequest

            public string ContentType
            {
                get { return null; }
            }

            public string GetQueryString(string value)
            {
                return null;
            }

            string IHttpRequest.QueryString
            {
                get { return null; }
            }

            IHttpHeader IHttpRequest.Header
            {
                get
                {
                    return this;
                }
            }


            /// <summary>
            /// Reads and writes go through the parsed Url, so setting a string re-parses it.
            /// </summary>
            public string TargetUrl
            {
                get { return Url.ToString(); }
                set { Url.Parse(value); }
            }

            string IHttpRequest.Method
            {
                get { return "POST"; }
            }

            #endregion

            #region IHttpHeader

            /// <summary>
            /// Maps IHttpHeader access by name onto this request's Header values.
            /// </summary>
            public string this[string name]
            {
                get { return Header.GetHeaderValue(name); }
                set { Header.SetHeaderValue(name, value); }
            }
            #endregion

            #region Authentication

            /// <summary>
            /// These fields are filled by IntDispatch from the channel's HttpClient before the
            /// request is handed to the message.
            /// </summary>
            private bool fUsesAuthentication;
            bool IHttpRequest.UsesAuthentication
            {
                get { return fUsesAuthentication; }
                set { fUsesAuthentication = value; }
            }

            private string fAuthUsername;
            string IHttpRequest.AuthUsername
            {
                get { return fAuthUsername; }
                set { fAuthUsername = value; }
            }

            private string fAuthPassword;
            string IHttpRequest.AuthPassword
            {
                get { return fAuthPassword; }
                set { fAuthPassword = value; }
            }

            #endregion
        }

        #endregion

    }
}
