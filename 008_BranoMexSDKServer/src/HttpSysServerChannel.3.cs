/*
 * Adapts an HttpListenerContext from the HTTP.sys-based server channel to the SDK's request,
 * header, response and network-info interfaces. Each member reads or writes the listener's request
 * or response directly. Request headers are reached through this object's own indexer, while
 * response headers go through a nested wrapper created on first use. Basic-auth credentials come
 * from the Authorization header, decoded by HttpHelpers whenever a credential property is read.
 */
using System;
using System.ComponentModel;
using BranoMex.SDK.Server;
using BranoMex.SDK;
using BranoMex.SDK.Helpers;
using System.Drawing;
using System.Net;

namespace BranoMex.SDK.Server {
  [ServerChannel]
  [ToolboxBitmap(typeof(ServerChannel), "Glyphs.HttpSysServerChannel.bmp")]
  [LicenseProvider(typeof(ROLicenseProvider))]
  [DefaultProperty("Bindings")]
  [DefaultClientChannel(typeof(BranoMex.SDK.IpHttpClientChannel))]
  public class HttpSysServerChannel : HttpServerChannel
  {
    /// <summary>
    /// Wraps the listener context for one request, so values always reflect that context at the
    /// moment of the call.
    /// </summary>
    public class HttpSysServerChannelInfo : ServerChannelInfo, IHttpRequest, IHttpHeader, IHttpResponse, INetworkServerChannelInfo {
      System.Net.HttpListenerContext fContext;
      bool fAreCredentialsDecoded;
      string fAuthUsername;
      string fAuthPassword;

      public HttpSysServerChannelInfo(ServerChannel serverChannel, System.Net.HttpListenerContext context) : base(serverChannel) {
        fAreCredentialsDecoded = false;
        fContext = context;
      }

      /// <summary>
      /// Returns the whole listener context rather than only its request, which is why headers are
      /// reached as Request.Request.Headers.
      /// </summary>
      public System.Net.HttpListenerContext Request {
        get {
          return fContext;
        }
      }

      /// <summary>
      /// Passes the raw Authorization header to HttpHelpers, which fills the username and password
      /// fields through out parameters.
      /// </summary>
      void DecodeCredentials() {
        if (fAreCredentialsDecoded) 
          return;

        HttpHelpers.DecodeBasicAuthCredentials(this.Request.Request.Headers["Authorization"], out this.fAuthUsername, out this.fAuthPassword);
      }

      public bool UsesAuthentication {
        get {
          DecodeCredentials();
          // A null or empty decoded username means the request is treated as unauthenticated.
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

      #region IHttpRequest Members

      public string Method {
        get {
          return fContext.Request.HttpMethod;
        }
      }

      public IHttpHeader Header {
        // The request headers are served by this object's own indexer, while the response headers
        // are reached through IHttpResponse.Header.
        get { return this; }
      }

      public string TargetUrl {
        get {
          // Returns only the path, so a request for "/bin?x=1" yields "/bin".
          return fContext.Request.Url.AbsolutePath;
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
          // For the raw URL "/bin?a=1&b=2" the '?' is at index 4, so the result is "a=1&b=2". A
          // URL with no '?' gives null, and a trailing '?' gives an empty string.
          var queryStringStart = rawUrl.IndexOf("?");
          if (queryStringStart > -1)
            return rawUrl.Substring(queryStringStart + 1);
          return null;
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

      ResponseHeader fResponse;
      /// <summary>
      /// Exposes the listener response's headers through IHttpHeader, keeping them separate from
      /// the request headers.
      /// </summary>
      class ResponseHeader : IHttpHeader {
        System.Net.HttpListenerContext fContext;

        public ResponseHeader(System.Net.HttpListenerContext context) {
          fContext = context;
        }

        public string this[string name] {
          get {
            return fContext.Response.Headers[name];
          }
          set {
            fContext.Response.Headers[name] = value;
          }
        }

      }


      IHttpHeader IHttpResponse.Header {
        get {
          // Built on the first call and then reused, so every later call returns the same wrapper.
          if (fResponse == null)
            fResponse = new ResponseHeader(fContext);
          return fResponse;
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

      string IHttpResponse.Status {
        get {
          return fContext.Response.StatusDescription;
        }
        set {
          fContext.Response.StatusDescription = value;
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




      #endregion


      #region IHttpRequest Members

      /// <summary>
      /// Both endpoints come straight from the listener request and give the local and client
      /// socket addresses.
      /// </summary>
      public System.Net.IPEndPoint LocalEndPoint {
        get {
          return fContext.Request.LocalEndPoint;
        }
      }

      public System.Net.IPEndPoint RemoteEndPoint {
        get {
          return fContext.Request.RemoteEndPoint;
        }
      }

      #endregion
    }
  }
}
