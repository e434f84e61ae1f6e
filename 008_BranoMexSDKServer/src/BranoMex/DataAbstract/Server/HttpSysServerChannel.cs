using System;
using System.Net;
using BranoMex.SDK.Exceptions;

#if DataAbstract
namespace BranoMex.DataAbstract.Server {
#else
namespace BranoMex.SDK.Server {
#endif
  [System.ComponentModel.LicenseProvider(typeof(BranoMex.SDK.ROLicenseProvider))]
  [BranoMex.SDK.ServerChannelAttribute()]
  [BranoMex.SDK.DefaultClientChannelAttribute(typeof(BranoMex.SDK.IpHttpClientChannel))]
  [System.Drawing.ToolboxBitmap(typeof(ServerChannel), "Glyphs.HttpSysServerChannel.bmp")]
  [System.ComponentModel.DefaultPropertyAttribute("Bindings")]
  public partial class HttpSysServerChannel : HttpServerChannel {
      public partial class HttpSysServerChannelInfo : ServerChannelInfo, BranoMex.SDK.IHttpRequest, BranoMex.SDK.IHttpHeader, IHttpResponse, INetworkServerChannelInfo {

        public HttpSysServerChannelInfo(ServerChannel serverChannel, HttpListenerContext context)
            : base(serverChannel) {
          fAreCredentialsDecoded = false;
          fContext = context;
        }

        public HttpListenerContext Request {
          get {
            return fContext;
          }
        }
  
        private void DecodeCredentials() {
          if (fAreCredentialsDecoded) return;
          BranoMex.SDK.Helpers.HttpHelpers.DecodeBasicAuthCredentials(this.Request.Request.Headers["Authorization"], out fAuthUsername, out fAuthPassword);
        }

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
  
        private partial class ResponseHeader : BranoMex.SDK.IHttpHeader {
          public ResponseHeader(HttpListenerContext context) {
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
  
        public string Method {
          get {
            return fContext.Request.HttpMethod;
          }
        }
  
        public BranoMex.SDK.IHttpHeader Header {
          get {
            return this;
          }
        }
  
        public string TargetUrl {
          get {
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
  
        public String GetQueryString(String name) {
          return fContext.Request.QueryString[name];
        }

        public string QueryString {
          get {
            string s = this.fContext.Request.RawUrl;
            int point = s.IndexOf("?");
            if (point > -1)
              return s.Substring(point + 1);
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
  
        #region Response Related Information
  
        IHttpHeader IHttpResponse.Header {
          get {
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
  
        #region INetworkServerChannelInfo Members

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
