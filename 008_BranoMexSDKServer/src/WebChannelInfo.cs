/*
 * Adapts one ASP.NET HttpContext to the SDK's channel, request and response interfaces, so a web
 * request can be handled like other server channels. Public members and the IHttpHeader indexer
 * read the request. The response side is reachable only through the explicit IHttpResponse
 * members, which write to Context.Response. Username and password come from the request's
 * Authorization header when the authentication properties are read.
 */
using System.Web;
using BranoMex.SDK.Server.Web;

namespace BranoMex.SDK.Server
{
    public class WebChannelInfo : IServerChannelInfo, BranoMex.SDK.IHttpHeader, BranoMex.SDK.IHttpRequest, IHttpResponse
    {
        private WebProcessor _owner;
        private HttpContext _context;

        public WebChannelInfo(WebProcessor owner, HttpContext context)
        {
            _owner = owner;
            _context = context;
            _credentialsDecoded = false;
        }

        public WebProcessor Owner => _owner;

        public HttpContext Context => _context;

        /// <summary>
        /// WebProcessor is returned as the ServerChannel, so the owning processor doubles as the
        /// channel.
        /// </summary>
        public ServerChannel ServerChannel => _owner;

        public string Method => _context.Request.HttpMethod;

        /// <summary>
        /// Reads and writes request headers; response headers go through the IHttpResponse.Header
        /// wrapper instead.
        /// </summary>
        public string this[string name]
        {
            get
            {
                return _context.Request.Headers[name];
            }

            set
            {
                _context.Request.Headers[name] = value;
            }
        }

        /// <summary>
        /// Returns this instance, so Header exposes request headers, while IHttpResponse.Header
        /// exposes response headers.
        /// </summary>
        public BranoMex.SDK.IHttpHeader Header => this;
        
        public string TargetUrl
        {
            get
            {
                return _context.Request.Url.PathAndQuery;
            }

            set
            {
            }
        }
        
        public string ContentType => _context.Request.ContentType;

        /// <summary>
        /// Reads the parsed query collection, so the value is decoded, unlike the raw QueryString
        /// property below.
        /// </summary>
        public string GetQueryString(string name) => _context.Request.QueryString[name];

        public string QueryString
        {
            get
            {
                // Returns the query string as it appears in the raw request URL.
                var rawUrl = _context.Request.RawUrl; 
                // Example: "/a?x=1&y=2" gives index 2, so Substring(3) returns "x=1&y=2"; "/a?"
                // gives an empty string, and no "?" gives null.
                var queryStringStart = rawUrl.IndexOf("?", System.StringComparison.Ordinal);
                if (queryStringStart > -1)
                { 
                    return rawUrl.Substring(queryStringStart+1);
                }
                else
                {
                    return null;
                }
            }
        }
        
        
        /// <summary>
        /// Maps the SDK header interface onto the response headers; the getter reads
        /// Response.Headers, the setter adds through AddHeader.
        /// </summary>
        class ResponseWrapper : BranoMex.SDK.IHttpHeader
        {
            private readonly HttpContext _context;

            public ResponseWrapper(HttpContext context)
            {
                _context = context;
            }

            public string this[string name]
            {
                get
                {
                    return _context.Response.Headers[name];
                }
                set
                {
                    _context.Response.AddHeader(name, value);
                }
            }
        }

        private ResponseWrapper _wrapper;

        /// <summary>
        /// The wrapper is built on first access and reused for later calls on this instance.
        /// </summary>
        BranoMex.SDK.IHttpHeader IHttpResponse.Header => _wrapper ?? (_wrapper = new ResponseWrapper(_context));
        
        System.Net.HttpStatusCode IHttpResponse.HttpCode
        {
            get
            {
                // Any integer status converts, even one with no named HttpStatusCode value.
                return (System.Net.HttpStatusCode)_context.Response.StatusCode;
            }
            set
            {
                _context.Response.StatusCode = (int)value;

                // The description is the enum name, for example NotFound for 404; an unnamed code
                // gives its number as text.
                _context.Response.StatusDescription = value.ToString();
            }
        }

        string IHttpResponse.ContentType
        {
            get
            {
                return _context.Response.ContentType;
            }

            set
            {
                _context.Response.ContentType = value;
            }
        }

        private readonly bool _credentialsDecoded;

        private string _authUsername;

        private string _authPassword;

        /// <summary>
        /// Fills both credential fields from the Authorization header through
        /// HttpHelpers.DecodeBasicAuthCredentials.
        /// </summary>
        private void DecodeCredentials()
        {
            if (_credentialsDecoded)
                return;

            BranoMex.SDK.Helpers.HttpHelpers.DecodeBasicAuthCredentials(_context.Request.Headers["Authorization"], out _authUsername, out _authPassword);
        }

        public bool UsesAuthentication
        {
            get
            {
                DecodeCredentials();

                // Authentication counts as used only when a non-empty username was decoded.
                return !string.IsNullOrEmpty(AuthUsername);
            }
            set
            {
                // We ignore setting this, as we can't send notification or challanged back.
            }
        }

        public string AuthUsername
        {
            get
            {
                DecodeCredentials();

                return _authUsername;
            }
            set
            {
            }
        }

        public string AuthPassword
        {
            get
            {
                DecodeCredentials();

                return _authPassword;
            }
            set
            {
            }
        }
    }
}
