namespace BranoMex.SDK.Server.Web {
  using System;
  using System.Web;
  using BranoMex.SDK;
  using BranoMex.SDK.Server;
  using BranoMex.SDK.Helpers;
  using System.IO;

  #region ServerChannelInfo
  /// <summary>
  /// Provides information about an inbound request for the current request.
  /// </summary>
  public partial class WebChannelInfo : IServerChannelInfo, IHttpHeader, IHttpRequest, IHttpResponse {
    /// <summary>
    /// Internal
    /// </summary>
    /// <param name="owner">Internal</param> 
    /// <param name="context">Internal</param> 
    public WebChannelInfo(WebProcessor owner, HttpContext context) {
      // As in the HttpListener channel, credentials are decoded from the header on demand.
      fAreCredentialsDecoded = false;
      this.fOwner = owner;
      this.fContext = context;
    }

    /// <summary>
    /// Returns the processor that received this message.
    /// </summary>
    public WebProcessor Owner {
      get {
        return this.fOwner;
      }
    }

    /// <summary>
    /// Returns the ASP.NET HTTP object that represents the current request.
    /// </summary>
    public HttpContext Context {
      get {
        return fContext;
      }
    }

    /// <summary>
    /// Returns the server channel that received this message.
    /// </summary>
    public ServerChannel ServerChannel {
      // The processor is itself the server channel, so this returns the same object as Owner.
      get {
        return this.fOwner;
      }
    }

    // IHttpRequest

    /// <summary>
    /// Provides the HTTP method used for this request.
    /// </summary>
    /// <remarks>
    /// Services send requests via POST, but if you perform custom HTTP requests to the service, this method can provide you information about the HTTP method used.
    /// </remarks>
    public string Method {
      get {
        return this.fContext.Request.HttpMethod;
      }
    }

    /// <summary>
    /// Gets or sets a HTTP header value
    /// </summary>
    public string this[string name] {
      get {
        return this.fContext.Request.Headers[name];
      }
      set {
        this.fContext.Request.Headers[name] = value;
      }
    }

    /// <summary>
    /// Provides access to HTTP headers information for this request.
    /// </summary>
    public IHttpHeader Header {
      get {
        return this;
      }
    }

    /// <summary>
    /// Gets the path and query of the requested URL.
    /// </summary>
    public string TargetUrl {
      get {
        // Unlike the HttpListener channel, the query string is part of the returned value here.
        return this.fContext.Request.Url.PathAndQuery;
      }
      set { }
    }

    /// <summary>
    /// Gets the HTTP content type of the request.
    /// </summary>
    public string ContentType {
      get {
        return this.fContext.Request.ContentType;
      }
    }

    /// <summary>
    /// Retrieves the value of a QueryString value, provided the request is an HTTP GET request.
    /// </summary>
    public string GetQueryString(string name) {
        return fContext.Request.QueryString[name];
    }

    /// <summary>
    /// Gets the HTTP query string, if present, if the request is an HTTP GET request. 
    /// </summary>
    public string QueryString {
      get {
        // The result is null when there is no "?", and an empty string when the "?" comes last.
        var rawUrl = fContext.Request.RawUrl;
        var queryStringStart = rawUrl.IndexOf("?");
        if (queryStringStart > -1)
          return rawUrl.Substring(queryStringStart + 1);
        return null;
      }
    }

    IHttpHeader IHttpResponse.Header {
      get {
        // Created once and reused for every header access on this request.
        if (fWrapper == null)
          fWrapper = new ResponseWrapper(fContext);
        return fWrapper;
      }
    }

    [Obsolete("Access HTTP code using the HttpCode property")]
    int IHttpResponse.Code {
      get {
        return this.fContext.Response.StatusCode;
      }
      set {
        this.fContext.Response.StatusCode = value;
      }
    }

    [Obsolete("Access HTTP status using the HttpCode property")]
    string IHttpResponse.Status {
      get {
        // In ASP.NET, Status is the full status line, code plus description, not just the
        // description.
        return this.fContext.Response.Status;
      }
      set {
        this.fContext.Response.Status = value;
      }
    }

    System.Net.HttpStatusCode IHttpResponse.HttpCode {
      get {
        return (System.Net.HttpStatusCode)this.fContext.Response.StatusCode;
      }
      set {
        this.fContext.Response.StatusCode = (int)value;
        // The numeric code followed by the enum name ends up as the Status line, for example "404 NotFound".
        this.fContext.Response.Status = String.Format("{0} {1}", (int)value, value);
      }
    }

    string IHttpResponse.ContentType {
      get {
        return this.fContext.Response.ContentType;
      }
      set {
        this.fContext.Response.ContentType = value;
      }
    }

    private void DecodeCredentials() {
      if (fAreCredentialsDecoded)
        return;
      var header = fContext.Request.Headers["Authorization"];
      HttpHelpers.DecodeBasicAuthCredentials(header, out fAuthUsername, out fAuthPassword);
    }

    /// <summary>
    /// Returns true if the client has attempted to use Basic Authentication for this request.
    /// </summary>
    public bool UsesAuthentication {
      get {
        DecodeCredentials();
        // An empty user name is reported as no authentication.
        return !String.IsNullOrEmpty(this.AuthUsername);
      }
      set {
        // empty for compatibility reasons.
      }
    }

    /// <summary>
    /// Returns the username specified in the Basic Authentication request.
    /// Not validated in any way.
    /// </summary>
    public string AuthUsername {

      get {
        DecodeCredentials();
        return fAuthUsername;
      }
      set {
        // empty for compatibility reasons.
      }
    }

    /// <summary>
    /// Returns the password specified in the Basic Authentication request.
    /// Not validated in any way.
    /// </summary>
    public string AuthPassword {
      get {
        DecodeCredentials();
        return fAuthPassword;
      }
      set {
        // empty for compatibility reasons.
      }
    }

    private partial class ResponseWrapper : IHttpHeader {
      public ResponseWrapper(HttpContext context)  {
        fContext = context;
      }

      public string this[string name] {
        get {
          return fContext.Response.Headers[name];
        }
        set {
          // AddHeader appends a value instead of replacing it, so setting the same name twice can
          // send the header twice.
          fContext.Response.AddHeader(name, value);
        }
      }
    }
  }
  #endregion

  #region Delegates
  /// <summary>
  /// Represents a method that can adjust the service definition stream returned for a request
  /// </summary>
  /// <param name="sender">The object raising the event</param>
  /// <param name="request">The object that encapsulates the HTTP request</param>
  /// <param name="rodlStream">The service definition stream, which may be replaced</param>
  public delegate void OnAdjustRodlHandler(object sender, HttpContext request, ref Stream rodlStream);
  #endregion
}
