/*
 * Sends a serialized message stream as an HTTP POST to TargetUrl with HttpWebRequest and hands the
 * reply back to the message for parsing. Headers come from two sources: the channel's own header
 * dictionary, and a per-call RequestWrapper that the message fills in through InitializeRequest.
 * The message's headers are applied last, so they override the channel's. The HaveRequest and
 * HaveResponse events let subscribers inspect or alter each web request and its response.
 * RetrieveRodl uses the same settings to issue a GET for the service description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Rodl;
using System.Drawing;

namespace BranoMex.SDK
{
    [ClientChannel]
    [ToolboxBitmap(typeof (ClientChannel), "Glyphs.WinInetHttpClientChannel.bmp")]
    public class WinInetHttpClientChannel : ClientChannel, IHttpClientChannel, IRodlAccess
    {
        private const string DEFAULT_USER_AGENT = "Remoting SDK for .NET Client";
        private const string DEFAULT_TARGET_URL = "http://localhost:8099/bin";
        /// <summary>
        /// Seconds, not milliseconds: requests multiply it by 1000, so the default of 30 becomes a
        /// 30000 ms HttpWebRequest.Timeout.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 30;
        private bool _keepAlive;
        private string _userAgent;
        private int _timeout;
        private bool _timeoutEnabled;
        private bool _useConnectionPooling;
        /// <summary>
        /// Stays null until the explicit IHttpRequest.Header getter first creates it, so a channel
        /// nobody added headers to skips the channel-header step in IntDispatch.
        /// </summary>
        private HttpHeaderDictionary _httpHeader;
        private EventHandler<WebHaveRequestEventArgs> _haveRequest;
        private EventHandler<WebHaveResponseEventArgs> _haveResponse;
        private bool _usesAuthentication;
        private string _authUsername;
        private string _authPassword;

        /// <summary>
        /// Sets the same defaults that the DefaultValue attributes below declare, so the designer
        /// treats a fresh instance as unmodified.
        /// </summary>
        public WinInetHttpClientChannel()
        {
            _userAgent = DEFAULT_USER_AGENT;
            TargetUrl = DEFAULT_TARGET_URL;
            _keepAlive = true;
            _timeoutEnabled = true;
            _timeout = DEFAULT_TIMEOUT;
            _useConnectionPooling = true;
        }

        [Category("Channel")]
        [DefaultValue(true)]
        public bool KeepAlive
        {
            get { return _keepAlive; }
            set { _keepAlive = value; }
        }

        [Category("Channel")]
        [DefaultValue(DEFAULT_USER_AGENT)]
        public string UserAgent
        {
            get { return _userAgent; }
            set { _userAgent = value; }
        }

        /// <summary>
        /// Applied to requests only while TimeoutEnabled is true; otherwise HttpWebRequest keeps
        /// its own default timeout.
        /// </summary>
        [Category("Channel")]
        [DefaultValue(DEFAULT_TIMEOUT)]
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        [Category("Channel")]
        [DefaultValue(true)]
        public bool TimeoutEnabled
        {
            get { return _timeoutEnabled; }
            set { _timeoutEnabled = value; }
        }

        [Category("Channel")]
        [DefaultValue(true)]
        public bool UseConnectionPooling
        {
            get { return _useConnectionPooling; }
            set { _useConnectionPooling = value; }
        }

        /// <summary>
        /// Headers placed here are copied onto every request IntDispatch sends, before the
        /// per-message headers, which can overwrite them.
        /// </summary>
        IHttpHeader IHttpRequest.Header
        {
            get
            {
                if (_httpHeader == null) _httpHeader = new HttpHeaderDictionary();
                return _httpHeader;
            }
        }
        string IHttpRequest.Method
        {
            get { return "POST"; }
        }
        [Browsable(false)]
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

        // Control how the reqest is generated and consumed
        [Category("Channel")]
        public event EventHandler<WebHaveRequestEventArgs> HaveRequest
        {
            // Delegate.Combine with a null first argument returns the added handler, so the first
            // subscription needs no special case.
            add { _haveRequest = Delegate.Combine(_haveRequest, value) as EventHandler<WebHaveRequestEventArgs>; }
            remove { _haveRequest = Delegate.Remove(_haveRequest, value) as EventHandler<WebHaveRequestEventArgs>; }
        }

        protected virtual void OnHaveRequest(WebHaveRequestEventArgs e)
        {
            if (_haveRequest != null) _haveRequest(this, e);
        }

        /// <summary>
        /// Returns early when nobody is subscribed, so no event-args object is built for every
        /// call.
        /// </summary>
        private void OnHaveRequest(WebRequest request)
        {
            if (_haveRequest == null) return;
            OnHaveRequest(new WebHaveRequestEventArgs(request));
        }

        [Category("Channel")]
        public event EventHandler<WebHaveResponseEventArgs> HaveResponse
        {
            add { _haveResponse = Delegate.Combine(_haveResponse, value) as EventHandler<WebHaveResponseEventArgs>; }
            remove { _haveResponse = Delegate.Remove(_haveResponse, value) as EventHandler<WebHaveResponseEventArgs>; }
        }

        protected virtual void OnHaveResponse(WebHaveResponseEventArgs e)
        {
            if (_haveResponse != null) _haveResponse(this, e);
        }

        private void OnHaveResponse(WebRequest request, WebResponse response)
        {
            if (_haveResponse == null) return;
            OnHaveResponse(new WebHaveResponseEventArgs(request, response));
        }

        /// <summary>
        /// The header dictionary is cloned rather than shared, so adding a header to the copy does
        /// not change the original; event handlers and credentials are copied by reference in
        /// CopyProperties.
        /// </summary>
        public override object Clone()
        {
            WinInetHttpClientChannel result = new WinInetHttpClientChannel();
            result.CopyProperties(this);
            if (_httpHeader != null) result._httpHeader = (HttpHeaderDictionary)_httpHeader.Clone();
            return result;
        }

        protected override void CopyProperties(ClientChannel source)
        {
            base.CopyProperties(source);
            // The cast throws InvalidCastException when the source is a different ClientChannel
            // type.
            var s = (WinInetHttpClientChannel)source;
            _userAgent = s._userAgent;
            _keepAlive = s._keepAlive;
            _haveRequest = s._haveRequest;
            _haveResponse = s._haveResponse;
            _timeout = s._timeout;
            _timeoutEnabled = s._timeoutEnabled;
            _useConnectionPooling = s._useConnectionPooling;
            _usesAuthentication = s._usesAuthentication;
            _authUsername = s._authUsername;
            _authPassword = s._authPassword;
        }

        /// <summary>
        /// With connection pooling on, the base status check is skipped entirely.
        /// </summary>
        protected override void CheckChannelStatus()
        {
            if (!_useConnectionPooling) base.CheckChannelStatus();
        }

        /// <summary>
        /// Progress is reported once, after the whole copy, with the full length. The transfer
        /// events and the copy helper both receive the caller's length, which is narrowed to int
        /// for the copy.
        /// </summary>
        private void CopyStreamToStream(Stream source, Stream destination, TransferDirection direction, long length)
        {
            TriggerOnTransferStart(direction, length);
            StreamHelpers.CopyStreamToStream(source, destination, (int)length);
            TriggerOnTransferProgress(direction, length);
            TriggerOnTransferEnd(direction);
        }


        protected override void IntDispatch(Stream request, IMessage response)
        {
            // Before-send hooks may replace the stream through ref, so every later use, including
            // ContentLength and the body copy, sees the substituted stream.
            TriggerBeforeSendStream(ref request);

            // Authentication settings travel in the wrapper so the message's InitializeRequest can
            // read or change them; the credential check below reads the wrapper, not the channel
            // fields.
            var req = new RequestWrapper(TargetUrl) { UsesAuthentication = _usesAuthentication, AuthUsername = _authUsername, AuthPassword = _authPassword };
            response.InitializeRequest(req);

            var r = (HttpWebRequest)WebRequest.Create(TargetUrl);

            r.UserAgent = _userAgent;
            r.Method = "POST";
            // The declared length must match the bytes written later from the same stream, or the
            // request stream rejects the write.
            r.ContentLength = request.Length;
            r.ContentType = response.ContentType;
            r.KeepAlive = _keepAlive;
            // Disables the 100-continue handshake, so the body is sent without waiting for an
            // interim reply. The setting is made on the ServicePoint, which HttpWebRequest shares
            // between requests to the same host.
            r.ServicePoint.Expect100Continue = false;

            if (req.UsesAuthentication)
            {
                r.Credentials = new NetworkCredential(req.AuthUsername, req.AuthPassword);
            }

            if (_httpHeader != null && _httpHeader != null)
                foreach (var header in _httpHeader)
                    r.Headers.Set(header.Key, header.Value);

            // Collects names that are both already on the web request and in the message's
            // headers. Their values are then set from the message, so message values win over
            // channel headers of the same name.
            var allHeaders = new List<String>(16);

            // Only header names already on the web request are compared here; a header the message
            // sets that is not yet there is added below. Names are gathered first because setting
            // headers while enumerating the collection would change it mid-loop.
            var keys = r.Headers.Keys;
            if (keys != null)
            {
                var enu = keys.GetEnumerator();
                if (enu != null)
                    try
                    {
                        while (enu.MoveNext())
                        {
                            var key = (string)enu.Current;

                            if (req.ContainsKey(key))
                                allHeaders.Add(key);
                        }
                    }
                    finally
                    {
                        if (enu is IDisposable)
                            ((IDisposable)enu).Dispose();
                    }
            }

            // Example: the channel header gives X-A: 1 and the message gives X-A: 2, so the
            // request ends up sending X-A: 2.
            for (var i = 0; i < allHeaders.Count; i++)
                r.Headers.Set(allHeaders[i], req[allHeaders[i]]);

            // Applies every message header, including ones the web request did not have yet.
            foreach (var header in req)
                r.Headers.Set(header.Key, header.Value);

            if (_timeoutEnabled) r.Timeout = _timeout * 1000;

            // Subscribers see the request after all headers and the timeout are set, but before
            // GetRequestStream, after which headers can no longer be changed.
            OnHaveRequest(r);

            // Rewinds the stream because earlier writers or hooks may have left it at its end.
            request.Seek(0, SeekOrigin.Begin);
            using (Stream reqStream = r.GetRequestStream())
            {
                CopyStreamToStream(request, reqStream, TransferDirection.Send, request.Length);
            }

            WebResponse webResponse;
            try
            {
                webResponse = r.GetResponse();
            }
            catch (WebException e)
            {
                webResponse = e.Response;
                if (webResponse == null) throw;
            }

            OnHaveResponse(r, webResponse);

            try
            {
                // The reply is buffered fully in memory so the after-receive hook can swap it and
                // the message reads a rewound, seekable stream.
                Stream data = new MemoryStream();
                using (Stream respStream = webResponse.GetResponseStream())
                    CopyStreamToStream(respStream, data, TransferDirection.Receive, webResponse.ContentLength);
                data.Seek(0, SeekOrigin.Begin);

                TriggerAfterReceiveStream(ref data);

                // InitializeRead runs before parsing; FinalizeRequest runs in a finally, so it
                // gets the wrapper even when ReadFromStream throws. The outer finally then closes
                // the web response.
                response.InitializeRead(this);
                try
                {
                    response.ReadFromStream(data);
                }
                finally
                {
                    response.FinalizeRequest(req);
                }
            }
            finally
            {
                webResponse.Close();
            }
        }

        RodlLibrary IRodlAccess.RetrieveRodl()
        {
            var r = (HttpWebRequest)HttpWebRequest.Create(new Uri(TargetUri, "rodl"));

            r.UserAgent = _userAgent;
            r.Method = "GET";
            // Keep-alive is always off for this one-off GET, whatever the KeepAlive property says.
            r.KeepAlive = false;
            if (_timeoutEnabled) r.Timeout = _timeout * 1000;

            OnHaveRequest(r);

            var response = r.GetResponse();

            OnHaveResponse(r, response);

            // The response stream is passed straight to RodlLibrary to parse.
            return new RodlLibrary(response.GetResponseStream());
        }

        /// <summary>
        /// A header dictionary that also acts as the request: Header returns this, so headers the
        /// message sets through IHttpRequest land in the same collection IntDispatch checks and
        /// enumerates.
        /// </summary>
        private class RequestWrapper : HttpHeaderDictionary, IHttpRequest
        {
            private string _targetUrl;
            private bool _usesAuthentication;
            private string _authUsername;
            private string _authPassword;

            /// <summary>
            /// Only the URL is set here; IntDispatch fills the authentication properties through
            /// the initializer right after construction.
            /// </summary>
            public RequestWrapper(string targetUrl)
            {
                _targetUrl = targetUrl;
            }
            public string ContentType
            {
                get { return null; }
            }
            public string QueryString
            {
                get { return null; }
            }
            public string GetQueryString(string value)
            {
                return null;
            }
            public string Method
            {
                get { return "POST"; }
            }
            public IHttpHeader Header
            {
                get { return this; }
            }
            public string TargetUrl
            {
                get { return _targetUrl; }
                set { _targetUrl = value; }
            }
            public bool UsesAuthentication
            {
                get { return _usesAuthentication; }
                set { _usesAuthentication = value; }
            }
            public string AuthUsername
            {
                get { return _authUsername; }
                set { _authUsername = value; }
            }
            public string AuthPassword
            {
                get { return _authPassword; }
                set { _authPassword = value; }
            }
        }

        #region IHttpClientChannel members

        /// <summary>
        /// Copied into a new RequestWrapper on each dispatch, so changes take effect on the next
        /// call.
        /// </summary>
        public bool UsesAuthentication
        {
            get { return _usesAuthentication; }
            set { _usesAuthentication = value; }
        }
        public string AuthUsername
        {
            get { return _authUsername; }
            set { _authUsername = value; }
        }
        public string AuthPassword
        {
            get { return _authPassword; }
            set { _authPassword = value; }
        }
        #endregion
    }
}
