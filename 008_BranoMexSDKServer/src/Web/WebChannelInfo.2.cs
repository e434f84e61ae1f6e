/*
 * Adapts an ASP.NET HttpContext to the SDK's server-channel, request, header and response
 * interfaces for requests handled by a WebProcessor. That WebProcessor is also reported as the
 * ServerChannel. Request data and response status are read and written on the context as each
 * member is called. Response headers go through a private wrapper made on first use, and
 * basic-auth credentials are decoded from the Authorization header by HttpHelpers when a
 * credential property is read.
 */
using System;
using BranoMex.SDK.Server;
using BranoMex.SDK;
using BranoMex.SDK.Helpers;
using System.Web;

namespace BranoMex.SDK.Server.Web {
  public partial class WebChannelInfo : IServerChannelInfo, IHttpHeader, IHttpRequest, IHttpResponse {
    bool fAreCredentialsDecoded;
    WebProcessor fOwner;
    HttpContext fContext;
    string fAuthUsername;
    string fAuthPassword;
    ResponseWrapper fWrapper;

    public WebChannelInfo(WebProcessor owner, HttpContext context){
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

    public ServerChannel ServerChannel {
      get {
        // The owning WebProcessor is the channel reported for this request.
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

    public IHttpHeader Header {
      get { return this; }
    }

    public string TargetUrl {
      get {
        // PathAndQuery keeps the query, so a request for "/bin?x=1" yields "/bin?x=1" rather than
        // "/bin".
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

    public string GetQueryString(string name) {
      return fContext.Request.QueryString[name];
    }

    public string QueryString {
      get {
        var rawUrl = fContext.Request.RawUrl;
        // Takes the text after the first '?' of the raw URL, so "/bin?a=1" gives "a=1". A URL with
        // no '?' gives null.
        var queryStringStart = rawUrl.IndexOf("?");
        if (queryStringStart > -1)
          return rawUrl.Substring(queryStringStart + 1);
        return null;
      }
    }


    IHttpHeader IHttpResponse.Header {
      get {
        // Built on the first call and reused afterwards.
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

    void DecodeCredentials() {
      if (fAreCredentialsDecoded) 
        return;

      HttpHelpers.DecodeBasicAuthCredentials(this.Context.Request.Headers["Authorization"], out this.fAuthUsername, out this.fAuthPassword);
    }

    public bool UsesAuthentication {
      get {
        DecodeCredentials();
        // A null or empty decoded username counts as no authentication.
        return !String.IsNullOrEmpty(this.AuthUsername);
      }
      set {
      }
    }

    public string AuthUsername {
      get {
        DecodeCredentials();
        return this.fAuthUsername;
      }
      set {
      }
    }

    public string AuthPassword {
      get {
        DecodeCredentials();
        return this.fAuthPassword;
      }
      set {
      }
    }

    private class ResponseWrapper : IHttpHeader {
      HttpContext fContext;

      public ResponseWrapper(HttpContext context){
        fContext = context;
      }

      public string this[string name] {
        get {
          return fContext.Response.Headers[name];
        }
        set {
          // Writes go through Response.AddHeader, while reads go through the Headers collection
          // indexer.
          fContext.Response.AddHeader(name, value);
        }
      }
    }
  }
}
