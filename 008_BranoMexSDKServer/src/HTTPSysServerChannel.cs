/*
 * Adapts one HttpListener request/response pair to the SDK's channel-info abstractions.
 * Server-channel processing can then read request data and set response status and headers without
 * touching HttpListenerContext directly. Each call gets an HttpSysServerChannelInfo built from the
 * channel and the listener context. The object serves as the request-header view itself, while a
 * nested ResponseHeader, created on first use, serves as the response-header view. Basic
 * credentials are parsed from the Authorization header whenever the username, password or
 * authentication flag is read.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Net;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

using BranoMex.SDK;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
  [System.Drawing.ToolboxBitmap(typeof(ServerChannel), "Glyphs.HttpSysServerChannel.bmp")]
  [BranoMex.SDK.ServerChannel()]
  [DefaultClientChannel(typeof(BranoMex.SDK.IpHttpClientChannel))]
  [System.ComponentModel.DefaultProperty("Bindings")]
  public partial class HttpSysServerChannel : HttpServerChannel
  {
    public partial class HttpSysServerChannelInfo : ServerChannelInfo, IHttpResponse, INetworkServerChannelInfo
    {
      public HttpSysServerChannelInfo(ServerChannel serverChannel, HttpListenerContext context) : base(serverChannel)
      {
        fAreCredentialsDecoded = false;
        fContext = context;
      }

      /// <summary>
      /// Returns the whole listener context rather than just its request, which is why callers
      /// reach headers through Request.Request.
      /// </summary>
      public HttpListenerContext Request
      {
        get {
          return fContext;
        }
      }

      private void DecodeCredentials() {
        if (fAreCredentialsDecoded)
          return;
        // Parses the Basic value of the Authorization header into the username and password fields
        // returned by the properties below.
        HttpHelpers.DecodeBasicAuthCredentials(Request.Request.Headers["Authorization"], out fAuthUsername, out fAuthPassword);
      }

      public bool UsesAuthentication {
        get {
          DecodeCredentials();
          // Authentication counts as used only when a non-empty username was decoded; a password
          // with an empty username does not count.
          return !String.IsNullOrEmpty(AuthUsername);
        }
        set{}
      }
    
      public string AuthUsername {
        get {
          DecodeCredentials();
          return fAuthUsername;
        }
        set{}
      }
    
      public string AuthPassword {
        get {
          DecodeCredentials();
          return fAuthPassword;
        }
        set{}
      }

      public string Method
      {
        get
        {
          return fContext.Request.HttpMethod;
        }
      }

      public IHttpHeader Header
      {
        get { return this; }
      }

      public string TargetUrl {
        get {
          // AbsolutePath drops the query, so a request for /bin?x=1 yields /bin; query values are
          // read through QueryString or GetQueryString instead.
          return fContext.Request.Url.AbsolutePath;
        }
        set
        {
        }
      }
    
      public string ContentType
      {
        get
        {
          return fContext.Request.ContentType;
        }
      }
    
      public string GetQueryString(string name)
      {
        return fContext.Request.QueryString[name];
      }
    
      public string QueryString {
        get {
          string rawUrl = fContext.Request.RawUrl;
          // Everything after the first question mark is returned raw, so /bin?a=1&b=2 gives
          // a=1&b=2, a URL ending in ? gives an empty string, and a URL without ? gives null.
          int idx = rawUrl.IndexOf("?");
        
          if (idx > -1)
            return rawUrl.Substring(idx+1);
          else
            return null;
        }
      }

      /// <summary>
      /// Implements IHttpHeader over the request headers, which is why Header returns this object.
      /// </summary>
      public string this[string name]
      {
        get
        {
          return fContext.Request.Headers[name];
        }
        set
        {
          fContext.Request.Headers[name] = value;
        }
      }
    
      partial class ResponseHeader : IHttpHeader
      {
        /// <summary>
        /// Wraps the same context but targets the response headers, giving IHttpResponse.Header a
        /// view separate from the request-header indexer.
        /// </summary>
        public ResponseHeader(HttpListenerContext context) {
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
            fContext.Response.Headers[name] = value;
          }
        }
      }
    
      IHttpHeader IHttpResponse.Header
      {
        get 
        {
          // Created on first access and reused, so every later access returns the same wrapper.
          if (fResponse == null)
            fResponse = new ResponseHeader(fContext);
          return fResponse;
        }
      }

      [Obsolete("Access HTTP code using the HttpCode property")]
      int IHttpResponse.Code
      {
        get{
          return fContext.Response.StatusCode;
        }
        set{
          fContext.Response.StatusCode = value;
        }
      }
    
      [Obsolete("Access HTTP status using the HttpCode property")]
      string IHttpResponse.Status
      {
        get {
          return fContext.Response.StatusDescription;
        }
        set {
          fContext.Response.StatusDescription = value;
        }
      }

      HttpStatusCode IHttpResponse.HttpCode
      {
        get
        {
          // Any integer status casts to the enum, even one with no named member.
          return (HttpStatusCode)fContext.Response.StatusCode;
        }
        set
        {
          // Sets both the numeric code and the reason phrase from the enum name, e.g.
          // HttpStatusCode.NotFound gives 404 with description NotFound.
          fContext.Response.StatusCode = (int)value;
          fContext.Response.StatusDescription = value.ToString();
        }
      }
    
      string IHttpResponse.ContentType
      {
        get {
          return fContext.Response.ContentType;
        }
        set {
          fContext.Response.ContentType = value;
        }
      }

      #region INetworkServerChannelInfo Members

      /// <summary>
      /// Both endpoints come straight from the listener request, giving callers the socket
      /// addresses of this connection.
      /// </summary>
      public System.Net.IPEndPoint LocalEndPoint
      {
        get { return fContext.Request.LocalEndPoint; }
      }

      public System.Net.IPEndPoint RemoteEndPoint
      {
        get { return fContext.Request.RemoteEndPoint; }
      }

      #endregion
    }
  }
}
