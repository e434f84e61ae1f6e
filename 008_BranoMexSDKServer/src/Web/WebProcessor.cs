/*
 * Serves remoting requests hosted under ASP.NET by routing each request on its PathInfo.
 * ProcessRequest first answers CORS preflight requests, then splits the path into a service name
 * and an optional request type and looks up a message dispatcher. Without a dispatcher it tries,
 * in order, extended dispatchers, the info and doc pages, the icon, the RODL, and a service's own
 * HTTP content, and otherwise reports an error. With one, GET returns the RODL and POST clones the
 * dispatcher's message, reads the body into it, dispatches it and writes the same message back as
 * the response. Any exception becomes a plain-text error response through SendError.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Xsl;
using System.ComponentModel;
using System.Reflection;
using System.Web; // ReferenceAdded System.Web
using System.Configuration; // ReferenceAdded System.Configuration
using System.CodeDom;
using BranoMex.SDK.Types;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Exceptions;
using System.Drawing.Imaging;

using BranoMex.InternetPack.Http;
using System.Runtime.InteropServices;

namespace BranoMex.SDK.Server.Web {
  [LicenseProvider(typeof(ROLicenseProvider))]
  public class WebProcessor : HttpServerChannel {
    
    private Assembly fEntryAssembly;

    /// <summary>
    /// Defaults: the info and doc pages are served, and responses carrying exception messages get
    /// status 500.
    /// </summary>
    public WebProcessor() : base() {
      ServeInfoPage = true;
      SendExceptionsAs500 = true;
    }

    /// <summary>
    /// SendRodl and the info and doc pages read this. When it is null, SendRodl falls back to the
    /// system RODL.
    /// </summary>
    public Assembly EntryAssembly {
      get { 
        return fEntryAssembly;
      }
      set { 
        fEntryAssembly = value;
      }
    }

    public event OnAdjustWebRodlHandler OnAdjustRodl;
    /// <summary>
    /// Each Trigger method does nothing without subscribers. Otherwise it rewinds the stream before
    /// and after the handler, so the handler and the later copy both read from the start. Through
    /// ref, the handler may swap the stream or supply one when it was null.
    /// </summary>
    protected virtual void TriggerOnAdjustRodl(System.Web.HttpContext request, ref Stream rodlStream) {
      if (OnAdjustRodl == null) return;
      if (rodlStream != null) rodlStream.Seek(0, SeekOrigin.Begin);
      OnAdjustRodl(this, request, ref rodlStream);
      if (rodlStream != null) rodlStream.Seek(0, SeekOrigin.Begin);
    }

    public event OnAdjustWebRodlHandler OnGetRodl;
    /// <summary>
    /// SendRodl passes a null stream here, so a handler can provide the whole RODL itself; a null
    /// stream after the call means the built-in source is used.
    /// </summary>
    protected virtual void TriggerOnGetRodl(System.Web.HttpContext request, ref Stream rodlStream) {
      if (OnGetRodl == null) return;
      if (rodlStream != null) rodlStream.Seek(0, SeekOrigin.Begin);
      OnGetRodl(this, request, ref rodlStream);
      if (rodlStream != null) rodlStream.Seek(0, SeekOrigin.Begin);
    }

    public event OnAdjustWebRodlHandler OnAdjustConvertedRodl;
    protected virtual void TriggerOnAdjustConvertedRodl(System.Web.HttpContext request, ref Stream rodlStream) {
      if (OnAdjustConvertedRodl == null) return;
      if (rodlStream != null) rodlStream.Seek(0, SeekOrigin.Begin);
      OnAdjustConvertedRodl(this, request, ref rodlStream);
      if (rodlStream != null) rodlStream.Seek(0, SeekOrigin.Begin);
    }
    
    #region Service Interface
    
    /// <summary>
    /// Opening and closing need no work here, since requests arrive through ProcessRequest.
    /// </summary>
    protected override void DoOpen() {
    }

    protected override void DoClose() {
    }

    #endregion

    /// <summary>
    /// Builds the RODL in steps: get, adjust, then convert if the dispatcher's message can convert
    /// it. The format is the first "service" query value; for ?service=A&amp;service=B it is A.
    /// </summary>
    private void SendRodl(System.Web.HttpContext context, MessageDispatcher dispatcher) {
      string xFormat = null;
      var formatP = context.Request.QueryString.GetValues("service");
      if (formatP != null && formatP.Length > 0) {
        xFormat = formatP[0];
      }
      context.Response.ContentType = "text/xml";
      Stream xStream = null;
      TriggerOnGetRodl(context, ref xStream);
      if (xStream == null) {
        if (fEntryAssembly != null) {
          xStream = (new RodlResource(fEntryAssembly)).GetRodl();
        } else {
          xStream = RodlResource.GetSystemRodl();
        }
      }

      TriggerOnAdjustRodl(context, ref xStream);
      // The /rodl path passes a null dispatcher, so that path always sends the unconverted RODL.
      if ((dispatcher != null) && (dispatcher.Message is IRodlConverter)) {
        string xResponseType;
        var convertedStream = ((IRodlConverter)dispatcher.Message).Convert(xStream, xFormat, out xResponseType);

        if (!string.IsNullOrEmpty(xResponseType)) context.Response.ContentType = xResponseType;

        // From here the converted stream replaces the original. Without OnAdjustConvertedRodl
        // subscribers nothing has rewound it yet, hence the reset on the next lines.
        xStream.Close();
        TriggerOnAdjustConvertedRodl(context, ref convertedStream);
        convertedStream.Position = 0;
        StreamHelpers.CopyStreamToStream(convertedStream, context.Response.OutputStream);
        return;
      }
      StreamHelpers.CopyStreamToStream(xStream, context.Response.OutputStream);
    }

    /// <summary>
    /// The body repeats the numeric code, for example "500 No dispatcher configured for 'X'.".
    /// </summary>
    private static void SendError(System.Web.HttpContext context, HttpStatusCode errorCode, string errorMessage) {
      context.Response.StatusCode = (int)errorCode;
      context.Response.ContentType = "text/plain";
      context.Response.Write((int)errorCode + " " + errorMessage);
    }

    /// <summary>
    /// Reads the Origin header of the current request into the event args;
    /// TriggerOnCustomCrossOrigin handlers may change AllowedOrigin before it is sent.
    /// </summary>
    private void SetCrossOriginHeader(System.Web.HttpResponse response) {
      if (!SendCrossOriginHeader) {
        return;
      }

      var args = new CustomCrossOriginEventArgs(HttpContext.Current != null ? HttpContext.Current.Request.Headers[HttpCorsConstants.HEADER_ORIGIN] : null, HttpCorsConstants.DEFAULT_ALLOWED_ORIGIN,
        HttpCorsConstants.DEFAULT_ALLOWED_METHODS, HttpCorsConstants.DEFAULT_ALLOWED_HEADERS, HttpCorsConstants.DEFAULT_MAX_AGE);

      TriggerOnCustomCrossOrigin(args);

      response.AppendHeader("Access-Control-Allow-Origin", args.AllowedOrigin);
    }

    /// <summary>
    /// A return of true means the request is fully answered. An OPTIONS request with cross-origin
    /// headers turned off also returns true, with an empty response.
    /// </summary>
    private bool HandleCrossOriginPermissionsRequest(System.Web.HttpRequest request, System.Web.HttpResponse response) {
      if (request.HttpMethod != "OPTIONS") {
        return false;
      }

      if (!SendCrossOriginHeader) {
        return true;
      }

      SetCrossOriginHeader(response);
      
      // The method and header lists are added only when the client asked for them in its
      // preflight.
      if (request.Headers.Get("Access-Control-Request-Method") != null && !String.IsNullOrEmpty(request.Headers.Get("Access-Control-Request-Method"))) {
        response.AppendHeader("Access-Control-Allow-Methods", "GET, POST, PUT, MERGE, DELETE, HEAD, OPTIONS");
      }

      if (request.Headers.Get("Access-Control-Request-Headers") != null && !String.IsNullOrEmpty(request.Headers.Get("Access-Control-Request-Headers"))) {
        response.AppendHeader("Access-Control-Allow-Headers", "Content-Type");
      }

      response.AppendHeader("Access-Control-Max-Age", HttpCorsConstants.DEFAULT_MAX_AGE_STRING);

      return true;
    }

    public void ProcessRequest(System.Web.HttpContext context) {

      try {
        
        if (HandleCrossOriginPermissionsRequest(context.Request, context.Response)) {
          return;
        }
      
        // Worked example: "/MyService/rodl" gives service "MyService" and request type "rodl"; "/"
        // gives an empty service name and a null request type.
        string xServiceName = context.Request.PathInfo;
        if (xServiceName.StartsWith("/")) {
          xServiceName = xServiceName.Substring(1);
        }
        string xRequestType = null;
        int xPos = xServiceName.IndexOf("/");
        if (xPos > -1) {
          xRequestType = xServiceName.Substring(xPos + 1);
          xServiceName = xServiceName.Substring(0, xPos);
        }

        // The header is added before any branch, so error responses carry it too.
        SetCrossOriginHeader(context.Response);

        var xDispatcher = this.Dispatchers[xServiceName];

        // If no Dispatcher configured, check the ExtendedDispatchers collection. If 
        // that one has the dispatcher used, we'll be all clear; 
        if (xDispatcher == null) {

          Stream xRequestStream = null;

          // Extended dispatchers are matched on the full PathInfo, not on the parsed service name.
          var xCustomDispatcher = this.ExtendedDispatchers.GetDispatcher(context.Request.PathInfo);

          if (xCustomDispatcher != null) {
            if (context.Request.InputStream != null) {
              // The copy is made seekable so the AfterReceive handler can read it and the
              // dispatcher can then start again at position 0.
              xRequestStream = StreamHelpers.StreamToSeekableStream(context.Request.InputStream);
              this.TriggerAfterReceiveStream(ref xRequestStream);
              xRequestStream.Position = 0;
            }

            // Output is buffered in memory so the BeforeSend handler can inspect or replace it
            // before it is copied to the client.
            Stream xResponseStream = new MemoryStream();

            context.Response.StatusDescription = "OK";
            context.Response.StatusCode = 200;
            context.Response.ContentType = "text/html";

            var xChannelInfo = new WebChannelInfo(this, context);
            xCustomDispatcher.Process(xChannelInfo, xChannelInfo, xChannelInfo, xRequestStream, xResponseStream);

            if (this.HasBeforeSendStream) {
              this.TriggerBeforeSendStream(ref xResponseStream);
            }

            xResponseStream.Position = 0;

            StreamHelpers.CopyStreamToStream(xResponseStream, context.Response.OutputStream);

            xResponseStream.Dispose();

            return;
          }

          // An empty service name, from "/" or no path, serves the info page.
          if ((xServiceName == "") && ServeInfoPage) {
            context.Response.ContentType = "text/html";
            context.Response.Write(HtmlServerInfo.GetServerInfo(EntryAssembly, this.Dispatchers, this.ExtendedDispatchers, context.Request.FilePath));
            return;
          }

          if ((xServiceName.ToLower() == "doc") && ServeInfoPage) {
            context.Response.Write(HtmlServerInfo.GetServerDocumentation(fEntryAssembly));
            context.Response.ContentType = "text/html";
            return;
          } 

          if (xServiceName == "favicon.ico") {
            StreamHelpers.CopyStreamToStream(typeof(IpHttpServerChannel).Assembly.GetManifestResourceStream("BranoMex.SDK.Server.Resources.BranoMex.SDK.ico"), context.Response.OutputStream);
            context.Response.ContentType = "image/x-icon";
            return;
          }

          // Without a dispatcher, /rodl serves the RODL only for GET and only when ServeRodl is
          // on; other cases fall through to the service lookup.
          if ((xServiceName == "rodl") && ServeRodl && ( context.Request.HttpMethod == "GET")) {
            SendRodl(context, null);
            return;
          }
          
          var xServiceFactory = Engine.ServiceManager.FindService(xServiceName);
          if (xServiceFactory != null) {

            // The instance is acquired with Guid.Empty and released in the finally block even if
            // the copy throws. A service without IServiceHttpInfo gets an empty response.
            var xInstance = xServiceFactory.ClassFactory.AcquireInstance(Guid.Empty);

            try {
              if (xInstance is IServiceHttpInfo) {
                bool xShouldDispose;
                string xContentType;
                var xServiceResponseStream = ((IServiceHttpInfo)(xInstance)).GetContentStream(xRequestType, out xShouldDispose, out xContentType);
                try {
                  StreamHelpers.CopyStreamToStream(xServiceResponseStream, context.Response.OutputStream);
                  context.Response.ContentType = xContentType;
                } finally {
                  // Only the service knows whether the stream it returned is its own to dispose,
                  // so it says so through xShouldDispose.
                  if (xShouldDispose) xServiceResponseStream.Dispose();
                }
              }
            } finally {
              xServiceFactory.ClassFactory.ReleaseInstance(Guid.Empty, xInstance);
            }
            return;
          }

          SendError(context, HttpStatusCode.InternalServerError, String.Format("No dispatcher configured for '{0}'.", xServiceName));
        } else {

          if (!xDispatcher.Enabled) {
            SendError(context, HttpStatusCode.InternalServerError, String.Format("The Dispatcher for '{0}' is disabled.", xServiceName));
            return;
          }

          if (xDispatcher.Message == null) {
            SendError(context, HttpStatusCode.InternalServerError, String.Format("The Dispatcher for '{0}' does not have a message configured.", xServiceName));
            return;
          }

          // With ServeRodl on, a GET to /Service or /Service/rodl returns the RODL and any other
          // sub-path is an error. With ServeRodl off, a GET falls to the POST check below and
          // fails.
          if (ServeRodl && (context.Request.HttpMethod == "GET")) {
            if ((xRequestType == null) || (xRequestType == "rodl")) {
              SendRodl(context, xDispatcher);
              return;
            }
            SendError(context, HttpStatusCode.InternalServerError, String.Format("Invalid path specified: '{0}'.", context.Request.PathInfo));
            return;
          }

          if ((context.Request.HttpMethod != "POST")) {
            SendError(context, HttpStatusCode.InternalServerError, String.Format("Request Type '{0}' not supported.", context.Request.HttpMethod));
            return;
          }
          
          // added special support for component's built-in AutoRodl mechanism         
          if (ServeRodl && (context.Request.ContentLength == 4) && (StreamHelpers.StreamToString(context.Request.InputStream) == "RODL")) {
            SendRodl(context, xDispatcher);
            return;
          }

          // The dispatcher's message acts as a template; each request reads into and answers from
          // its own clone.
          var xRequestMessage = xDispatcher.Message.Clone();

          var xChannel = new WebChannelInfo(this, context);

          // The size is checked from ContentLength before any body is read. The thrown exception
          // ends in the catch blocks below.
          if (SecurityOptions.EnforceSecurity && (context.Request.ContentLength > SecurityOptions.MaxRequestSize)) {
            SecurityOptions.ThrowMessageSizeExceededException(context.Request.ContentLength);
          }

          xRequestMessage.InitializeRead(xChannel);

          if (HasAfterReceiveStream) {

            // The body is copied using ContentLength so the AfterReceive handler gets its own
            // stream to inspect or replace.
            Stream xStream = StreamHelpers.CopyStreamToStream(context.Request.InputStream, context.Request.ContentLength);

            TriggerAfterReceiveStream(ref xStream);
            xRequestMessage.ReadFromStream(xStream);
          }
          else {
            xRequestMessage.ReadFromStream(context.Request.InputStream);
          }

          // Dispatch writes the reply into the same message object, which is why it is written
          // back out below.
          Dispatch(xRequestMessage, xChannel);

          // Exception replies keep their serialized body but are flagged with status 500 when
          // SendExceptionsAs500 is on.
          if (SendExceptionsAs500 && xRequestMessage.MessageType == MessageType.Exception) {
            context.Response.StatusCode = 500;
          }

          context.Response.ContentType = xRequestMessage.ContentType;

          if (HasBeforeSendStream) {

            Stream xStream = xRequestMessage.GetStream();

            TriggerBeforeSendStream(ref xStream);

            StreamHelpers.CopyStreamToStream(xStream, context.Response.OutputStream);
          }
          else {
            xRequestMessage.WriteToStream(context.Response.OutputStream);
          }
        }
      }
      catch (HttpRequestInvalidException e) {
        SendError(context, e.ErrorCode, e.ErrorMessage);
      }
      catch (Exception e) {
        SendError(context, HttpStatusCode.InternalServerError, e.Message);
      }
    }
  }
}
