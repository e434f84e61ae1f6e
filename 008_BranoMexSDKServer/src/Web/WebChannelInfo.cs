/*
 * Exposes an ASP.NET HttpContext to the SDK as channel info and HTTP response, mirroring the
 * HttpListener-based channel info for requests hosted in a web application. An instance is built
 * per request together with its owning WebProcessor, which it also reports as its server channel.
 * Request headers are read through the object itself and response headers through a
 * ResponseWrapper created on first use. Basic credentials are parsed from the Authorization header
 * on demand.
 */
using System;
using System.Web;
using System.Configuration.Install;
using System.Net;
using System.Web.Configuration;
using System.Web.Security;

using BranoMex.SDK.Types;
using BranoMex.SDK.Helpers;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace BranoMex.SDK.Server.Web
{
  public partial class WebChannelInfo : IServerChannelInfo, IHttpResponse
  {
    public WebChannelInfo(WebProcessor owner, HttpContext context)
    {
      fAreCredentialsDecoded = false;
      fOwner = owner;
      fContext = context;
    }
    public WebProcessor Owner
    {
      get { 
        return fOwner;
      }
    }
    public HttpContext Context
    {
      get {
        return fContext;
      }
    }
    public ServerChannel ServerChannel
    {
      get
      {
        // Hands the owning processor back as the ServerChannel, so code holding this info reaches
        // the same processor through either property.
        return fOwner;
      }
    }
    public string Method
    {
      get
      {
        return fContext.Request.HttpMethod;
      }
    }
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
    public IHttpHeader Header
    {
      get { return this; }
    }
    public string TargetUrl {
      get {
        // Unlike the listener-based channel, PathAndQuery keeps the query, so /bin?x=1 yields
        // /bin?x=1.
        return fContext.Request.Url.PathAndQuery;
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
        // Returns the raw text after the first question mark, or null when there is none; /bin?a=1
        // gives a=1.
        int idx = rawUrl.IndexOf("?");
        
        if (idx > -1)
          return rawUrl.Substring(idx+1);
        else
          return null;
      }
    }
    
    partial class ResponseWrapper : IHttpHeader
    {
      public ResponseWrapper(HttpContext context) {
        fContext = context;
      }
      public string this[string name] {        
        get
        {
          return fContext.Response.Headers[name];
        }
        set
        {
          // Writes go through AddHeader instead of assigning into the Headers collection that
          // reads use.
          fContext.Response.AddHeader(name, value);
        }
      }
    }
    
    IHttpHeader IHttpResponse.Header
    {
      get 
      {
        // Built on first access and reused for later accesses.
        if (fWrapper == null)
          fWrapper = new ResponseWrapper(fContext);
        return fWrapper;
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
        return (HttpStatusCode)fContext.Response.StatusCode;
      }
      set
      {
        // The reason phrase comes from the enum name, e.g. HttpStatusCode.OK gives 200 with
        // description OK.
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
    
    private void DecodeCredentials() {
      if (fAreCredentialsDecoded)
        return;
      // Parses the Basic value of the Authorization header into the username and password fields
      // returned by the properties below.
      HttpHelpers.DecodeBasicAuthCredentials(fContext.Request.Headers["Authorization"], out fAuthUsername, out fAuthPassword);
    }
    
    public bool UsesAuthentication
    {
      get {
        DecodeCredentials();
        // True only when a non-empty username was decoded.
        return !String.IsNullOrEmpty(AuthUsername);
      }
      set{}
    }
    
    public string AuthUsername
    {
      get {
        DecodeCredentials();
        return fAuthUsername;
      }
      set{}
    }
    
    public string AuthPassword
    {
      get {
        DecodeCredentials();
        return fAuthPassword;
      }
      set{}
    }
  }
}
