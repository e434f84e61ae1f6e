namespace BranoMex.SDK.Server
{
  using System;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Drawing;
  using System.Net;
  using BranoMex.SDK;
  using BranoMex.SDK.Server;
  using BranoMex.SDK.Helpers;

  /// <summary>
  /// A server channel that can host SDK packages over HTTP
  /// </summary>
  /// <remarks>
  /// This channel requires the system's HTTP.SYS web service.
  /// </remarks>
  [LicenseProvider(typeof(ROLicenseProvider))]
  [ToolboxBitmap(typeof(ServerChannel), "Glyphs.HttpSysServerChannel.bmp")]
  [ServerChannel]
  [DefaultClientChannel(typeof(BranoMex.SDK.IpHttpClientChannel))]
  [DefaultProperty("Bindings")]
  public partial class HttpSysServerChannel : HttpServerChannel
  {
    /// <summary>
    /// Provides information about an inbound request for the current request.
    /// </summary>
    public partial class HttpSysServerChannelInfo : ServerChannelInfo, IHttpRequest, IHttpHeader, IHttpResponse, INetworkServerChannelInfo
    {
      private readonly HttpListenerContext fContext;
      private bool fAreCredentialsDecoded;
      private string fAuthUsername;
      private string fAuthPassword;
      private ResponseHeader fResponse;

      /// <summary>
      /// Internal
      /// </summary>
      /// <param name="serverChannel">Internal</param> 
      /// <param name="context">Internal</param> 
      public HttpSysServerChannelInfo(ServerChannel serverChannel, HttpListenerContext context)
          : base(serverChannel)
      {
        // Credentials are decoded lazily from the Authorization header when they are first asked
        // for.
        fAreCredentialsDecoded = false;
        this.fContext = context;
      }

      /// <summary>
      /// Returns the Http object that represents the current request
      /// </summary>
      public HttpListenerContext Request
      {
        get
        {
          return fContext;
        }
      }
      private void DecodeCredentials()
      {
        // This flag is what makes the decode happen only once per request.
        if (fAreCredentialsDecoded)
        {
          return;
        }
        // If the header is missing, the value passed on is null and decoding happens in
        // HttpHelpers.
        var header = Request.Request.Headers["Authorization"];
        HttpHelpers.DecodeBasicAuthCredentials(header, out fAuthUsername, out fAuthPassword);
        fAreCredentialsDecoded = true;
      }

      /// <summary>
      /// Returns true if the client has attempted to use Basic Authentication for this request.
      /// </summary>
      public bool UsesAuthentication
      {
        get
        {
          DecodeCredentials();
          // An empty user name counts the same as no authentication, even if a password was sent.
          return !String.IsNullOrEmpty(this.AuthUsername);
        }

        // The setters do nothing; the values always come from the request header.
        set
        {
          // empty for compatibility reasons.
        }
      }

      /// <summary>
      /// Returns the username specified in the Basic Authentication request.
      /// Not validated in any way.
      /// </summary>
      public string AuthUsername
      {

        get
        {
          DecodeCredentials();
          return fAuthUsername;
        }

        set
        {
          // empty for compatibility reasons.
        }
      }

      /// <summary>
      /// Returns the password specified in the Basic Authentication request.
      /// Not validated in any way.
      /// </summary>
      public string AuthPassword
      {
        get
        {
          DecodeCredentials();
          return fAuthPassword;
        }
        set
        {
          // empty for compatibility reasons.
        }
      }

      /// <summary>
      /// Provides the HTTP method used for this request.
      /// </summary>
      /// <remarks>
      /// Services send requests via POST, but if you perform custom HTTP requests to the service, this method can provide you information about the HTTP method used.
      /// </remarks>
      public string Method
      {
        get
        {
          return this.fContext.Request.HttpMethod;
        }
      }

      /// <summary>
      /// Provides access to HTTP headers information for this request.
      /// </summary>
      public IHttpHeader Header
      { // IHttpRequest
        get
        {
          return this;
        }
      }

      /// <summary>
      /// Gets the path of the requested URL.
      /// </summary>
      public string TargetUrl
      {
        get
        {
          // Only the path is returned, without the query string, unlike the ASP.NET channel, which
          // returns path and query.
          return this.fContext.Request.Url.AbsolutePath;
        }
        set { }
      }

      /// <summary>
      /// Gets the HTTP content type of the request.
      /// </summary>
      public string ContentType
      { // IHttpRequest
        get
        {
          return fContext.Request.ContentType;
        }
      }

      /// <summary>
      /// Retrieves the value of a QueryString value, provided the request is an HTTP GET request.
      /// </summary>
      public string GetQueryString(string name)
      { // IHttpRequest
        return fContext.Request.QueryString[name];
      }

      /// <summary>
      /// Gets the HTTP query string, if present, if the request is an HTTP GET request. 
      /// </summary>
      public string QueryString
      { // IHttpRequest
        get
        {
          // The raw URL is used so the query string comes back exactly as sent. The result is
          // null, not empty, when there is no "?".
          var rawUrl = fContext.Request.RawUrl;
          var queryStringStart = rawUrl.IndexOf("?");
          if (queryStringStart > -1)
            return rawUrl.Substring(queryStringStart + 1);
          return null;
        }
      }

      /// <summary>
      /// Gets or sets a HTTP header value
      /// </summary>
      public string this[string name]
      { // IHttpHeader
        get
        {
          return fContext.Request.Headers[name];
        }
        set
        {
          // This writes to the request headers, not the response. Response headers go through
          // IHttpResponse.Header.
          fContext.Request.Headers[name] = value;
        }
      }

      IHttpHeader IHttpResponse.Header
      { // IHttpResponse
        get
        {
          // The wrapper is created on first use and then reused for the rest of the request.
          if (fResponse == null)
            fResponse = new ResponseHeader(fContext);
          return fResponse;
        }
      }

      System.Net.HttpStatusCode IHttpResponse.HttpCode
      { // IHttpResponse
        get
        {
          return (HttpStatusCode)this.fContext.Response.StatusCode;
        }
        set
        {
          this.fContext.Response.StatusCode = (int)value;
          // The description is the enum name, for example HttpStatusCode.NotFound gives "NotFound"
          // rather than "Not Found".
          this.fContext.Response.StatusDescription = value.ToString();
        }
      }

      string IHttpResponse.ContentType
      { // IHttpResponse
        get
        {
          return this.fContext.Response.ContentType;
        }
        set
        {
          this.fContext.Response.ContentType = value;
        }
      }
      private partial class ResponseHeader : IHttpHeader
      {
        private readonly HttpListenerContext fContext;

        public ResponseHeader(HttpListenerContext context)
        {
          fContext = context;
        }

        public string this[string name]
        {
          get
          {
            return fContext.Response.Headers[name];
          }
          set
          {
            ((System.Collections.Specialized.NameValueCollection)fContext.Response.Headers)[name] = value;
          }
        }
      }

      /// <summary>
      /// The local IP and port the request is connected to
      /// </summary>
      public IPEndPoint LocalEndPoint
      {
        get
        {
          return fContext.Request.LocalEndPoint;
        }
      }

      /// <summary>
      /// The remote IP and port the request is connected to
      /// </summary>
      public IPEndPoint RemoteEndPoint
      {
        get
        {
          return fContext.Request.RemoteEndPoint;
        }
      }
    }

  }
}
