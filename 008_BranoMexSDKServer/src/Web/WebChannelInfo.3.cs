/*
 * Adapts an ASP.NET HttpContext to the SDK's request, header and response interfaces, tied to the
 * WebProcessor that owns it. Request members read fContext.Request directly. The explicit
 * IHttpResponse members write status, content type and headers to fContext.Response. Basic-auth
 * credentials come from the Authorization header when an auth property is read.
 */
using System;
using System.Security.Principal;
using System.Web;

namespace BranoMex.SDK.Server.Web {
  public partial class WebChannelInfo : IServerChannelInfo, BranoMex.SDK.IHttpHeader, BranoMex.SDK.IHttpRequest, IHttpResponse {
    public WebChannelInfo(WebProcessor owner, HttpContext context) {
      fAreCredentialsDecoded = false;
      fOwner = owner;
      fContext = context;
    }

    public WebProcessor Owner {
      get {
        return fOwner;
      }
    }

    public HttpContext Context {
      get {
        return fContext;
      }
    }
    
    /// <summary>
    /// Returns the owning WebProcessor, so the processor serves as the channel for this request.
    /// </summary>
    public ServerChannel ServerChannel {
      get {
        return fOwner;
      }
    }
  
    public string Method {
      get {
        return fContext.Request.HttpMethod;
      }
    }
  
    public string this[string name] {
      get {
        return fContext.Request.Headers[name];
      }
      set {
        fContext.Request.Headers[name] = value;
      }
    }
  
    /// <summary>
    /// Returns this instance, so lookups go through the indexer above and reach request headers,
    /// not response ones.
    /// </summary>
    public BranoMex.SDK.IHttpHeader Header {
      get {
        return this;
      }
    }
  
    /// <summary>
    /// Keeps the query string: a request for /svc/bin?x=1 yields /svc/bin?x=1.
    /// </summary>
    public string TargetUrl {
      get {
        return fContext.Request.Url.PathAndQuery;
      }
      set {
      }
    }
  
    public string ContentType {
      get {
        return fContext.Request.ContentType;
      }
    }
  
    public String GetQueryString(String name) {
      return fContext.Request.QueryString[name];
    }

    /// <summary>
    /// Takes everything after the first '?' in the raw URL: /svc?a=1&amp;b=2 gives a=1&amp;b=2,
    /// /svc? gives an empty string, and no '?' gives null.
    /// </summary>
    public string QueryString {
      get {
        string s = this.fContext.Request.RawUrl;
        int point = s.IndexOf("?");
        if (point > -1)
          return s.Substring(point + 1);
        return null;
      }
    }
  
    private partial class ResponseWrapper : BranoMex.SDK.IHttpHeader {
      public ResponseWrapper(HttpContext context) {
        fContext = context;
      }

      /// <summary>
      /// Reads come from Response.Headers, but writes go through AddHeader instead of assigning
      /// into the collection.
      /// </summary>
      public string this[string name] {
        get {
          return fContext.Response.Headers[name];
        }
        set {
          fContext.Response.AddHeader(name, value);
        }
      }
    }
  
    #region Response Related Information
  
    /// <summary>
    /// The wrapper is built on first access, and the same instance is returned afterwards.
    /// </summary>
    IHttpHeader IHttpResponse.Header {
      get {
        if (fWrapper == null)
          fWrapper = new ResponseWrapper(fContext);
        return fWrapper;
      }

    }
  
    int IHttpResponse.Code {
      get {
        return fContext.Response.StatusCode;
      }
      set {
        fContext.Response.StatusCode = value;
      }
    }
  
    string IHttpResponse.ContentType {
      get {
        return fContext.Response.ContentType;
      }
      set {
        fContext.Response.ContentType = value;
      }
    }
  
    string IHttpResponse.Status {
      get {
        return fContext.Response.StatusDescription;
      }
      set {
        fContext.Response.StatusDescription = value;
      }
    }

    #endregion

    /// <summary>
    /// Splits a Basic Authorization header into the two credential fields, returning early if
    /// fAreCredentialsDecoded is set.
    /// </summary>
    private void DecodeCredentials() {
      if (fAreCredentialsDecoded) return;
      BranoMex.SDK.Helpers.HttpHelpers.DecodeBasicAuthCredentials(this.fContext.Request.Headers["Authorization"], out fAuthUsername, out fAuthPassword);
    }

    /// <summary>
    /// True only when the decoded user name is non-empty, so a password alone does not count.
    /// </summary>
    public bool UsesAuthentication {
      get {
        DecodeCredentials();
        return !String.IsNullOrEmpty(this.AuthUsername);
        
      }
      set {
      }
    }

    public string AuthUsername {
      get {
        DecodeCredentials();
        return fAuthUsername;
      }
      set {
      }
    }

    public string AuthPassword {
      get {
        DecodeCredentials();
        return fAuthPassword;
      }
      set {
      }
    }
  }
}
