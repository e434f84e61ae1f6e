using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Base of the HTTP server channels. Answers a request by its path: "/&lt;dispatcher&gt;" takes
  /// a message (POST) or gives the RODL (GET), "/" the info page, "/rodl" the RODL,
  /// "/favicon.ico" the icon, "/clientaccesspolicy.xml" and "/crossdomain.xml" the access policy;
  /// registered extended dispatchers take their paths; OPTIONS gets the CORS answer.
  /// </summary>
  public abstract class HttpServerChannel : ServerChannel, IHttpServer
  {
    private readonly HttpDispatchers fExtendedDispatchers = new HttpDispatchers();
    private readonly HttpSecurityOptions fSecurityOptions = new HttpSecurityOptions();

    protected HttpServerChannel()
    {
      // DefaultValue does not set anything, so these assignments keep the values in line with the
      // attributes.
      ServeRodl = true;
      ServeInfoPage = true;
    }

    #region Properties

    [DefaultValue(false)]
    public bool SendCrossOriginHeader { get; set; }

    [DefaultValue(ClientAccessPolicyType.AllowNone)]
    public ClientAccessPolicyType SendClientAccessPolicyXml { get; set; }

    [DefaultValue(true)]
    public bool ServeRodl { get; set; }

    [DefaultValue(true)]
    public bool ServeInfoPage { get; set; }

    [DefaultValue(false)]
    public bool SendExceptionsAs500 { get; set; }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public HttpSecurityOptions SecurityOptions
    {
      get { return fSecurityOptions; }
    }

    [Browsable(false)]
    public HttpDispatchers ExtendedDispatchers
    {
      get { return fExtendedDispatchers; }
    }

    #endregion

    #region Events

    public event EventHandler<CustomCrossOriginEventArgs> OnCustomCrossOrigin;
    public event EventHandler<ClientAccessPolicyEventArgs> OnGetClientAccessPolicy;
    public event EventHandler<RodlEventArgs> OnGetRodl;

    protected void TriggerOnCustomCrossOrigin(CustomCrossOriginEventArgs e)
    {
      var handler = OnCustomCrossOrigin;
      if (handler != null)
        handler(this, e);
    }

    #endregion

    #region IHttpServer

    public void Register(IHttpDispatcher dispatcher)
    {
      // A dispatcher already registered is not added twice.
      if (!fExtendedDispatchers.Contains(dispatcher))
        fExtendedDispatchers.Add(dispatcher);
    }

    public void Unregister(IHttpDispatcher dispatcher)
    {
      fExtendedDispatchers.Remove(dispatcher);
    }

    #endregion

    /// <summary>
    /// Answers one HTTP request. The status, content type and headers are set on the response
    /// before any byte is written to responseData.
    /// </summary>
    protected void ProcessHttpRequest(IServerChannelInfo channelInfo, IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData)
    {
      try
      {
        var origin = request.Header[HttpCorsConstants.HEADER_ORIGIN];
        var cors = new CustomCrossOriginEventArgs(origin, HttpCorsConstants.DEFAULT_ALLOWED_ORIGIN, HttpCorsConstants.DEFAULT_ALLOWED_METHODS,
          HttpCorsConstants.DEFAULT_ALLOWED_HEADERS, HttpCorsConstants.DEFAULT_MAX_AGE);
        if (SendCrossOriginHeader)
        {
          // The handler may change the origin or turn sending off. The header is set before any
          // branch, so preflights and errors carry it too.
          TriggerOnCustomCrossOrigin(cors);
          if (cors.SendCrossOriginHeader)
            response.Header[HttpCorsConstants.HEADER_ALLOWED_ORIGIN] = cors.AllowedOrigin;
        }

        if (request.Method == "OPTIONS")
        {
          // A preflight never reaches a dispatcher; it gets the allowed methods and headers it
          // asks for.
          if (SendCrossOriginHeader && cors.SendCrossOriginHeader)
          {
            if (!String.IsNullOrEmpty(request.Header[HttpCorsConstants.HEADER_REQUEST_METHODS]))
              response.Header[HttpCorsConstants.HEADER_ALLOWED_METHODS] = cors.AllowedMethods;
            if (!String.IsNullOrEmpty(request.Header[HttpCorsConstants.HEADER_REQUEST_HEADERS]))
              response.Header[HttpCorsConstants.HEADER_ALLOWED_HEADERS] = cors.AllowedHeaders;
            response.Header[HttpCorsConstants.HEADER_MAX_AGE] = cors.AccessControlMaxAge.ToString();
          }
          // OPTIONS always gets 200, even when no CORS headers were added.
          response.HttpCode = HttpStatusCode.OK;
          return;
        }

        // The query is cut off first, so "/bin?x=1" matches the dispatcher "bin".
        var path = request.TargetUrl ?? "";
        var queryStart = path.IndexOf('?');
        if (queryStart > -1)
          path = path.Substring(0, queryStart);

        // Extended dispatchers are tried before the message dispatchers, so a registered path
        // hides a dispatcher of the same name. The first one registered that accepts the path
        // wins.
        var extendedDispatcher = fExtendedDispatchers.GetDispatcher(path);
        if (extendedDispatcher != null)
        {
          // These are defaults; the extended dispatcher may overwrite status and content type in
          // Process.
          response.HttpCode = HttpStatusCode.OK;
          response.ContentType = HttpContentTypes.HTML;
          // The extended dispatchers read the body as a whole (HttpApi's JSON body), so it is
          // handed on seekable.
          extendedDispatcher.Process(channelInfo, request, response, StreamHelpers.StreamToSeekableStream(requestData), responseData);
          return;
        }

        // "/bin" gives the dispatcher name "bin"; "/bin/rodl" the sub path "rodl".
        var serviceName = path.TrimStart('/');
        string requestType = null;
        var slash = serviceName.IndexOf('/');
        if (slash > -1)
        {
          // "/bin/a/b" gives the sub path "a/b"; only "", "rodl" or no sub path serve the RODL on
          // GET.
          requestType = serviceName.Substring(slash + 1);
          serviceName = serviceName.Substring(0, slash);
        }

        var dispatcher = Dispatchers[serviceName];
        if (dispatcher == null)
        {
          ProcessOtherRequest(serviceName, request, response, responseData);
          return;
        }

        if (!dispatcher.Enabled || dispatcher.Message == null)
        {
          SendError(response, responseData, HttpStatusCode.InternalServerError, String.Format("The Dispatcher for '{0}' is disabled or has no message.", serviceName));
          return;
        }

        if (request.Method == "GET")
        {
          // A GET on "/bin", "/bin/" or "/bin/rodl" gets the RODL. Any other sub path, or
          // ServeRodl off, gets 500.
          if (ServeRodl && (requestType == null || requestType == "" || requestType == "rodl"))
            SendRodl(request, response, responseData, dispatcher);
          else
            SendError(response, responseData, HttpStatusCode.InternalServerError, String.Format("Invalid path specified: '{0}'.", path));
          return;
        }

        if (request.Method != "POST")
        {
          SendError(response, responseData, HttpStatusCode.InternalServerError, String.Format("Request Type '{0}' not supported.", request.Method));
          return;
        }

        // The body is buffered so its length can be checked, the "RODL" probe can read it, and it
        // can be rewound below.
        var body = StreamHelpers.StreamToSeekableStream(requestData);
        // An oversized body throws HttpRequestInvalidException, which the catch below answers with
        // 413.
        if (SecurityOptions.EnforceSecurity && body.Length > SecurityOptions.MaxRequestSize)
          SecurityOptions.ThrowMessageSizeExceededException(body.Length);

        // A body of just "RODL" asks for the RODL (the clients' automatic RODL download).
        if (ServeRodl && body.Length == 4 && StreamHelpers.StreamToAnsiString(body) == "RODL")
        {
          SendRodl(request, response, responseData, dispatcher);
          return;
        }
        // The "RODL" probe may have moved the position, so the message must read from byte 0.
        body.Position = 0;
        if (HasAfterReceiveStream)
          TriggerAfterReceiveStream(ref body);

        // Every request reads into its own copy of the configured message.
        var message = dispatcher.Message.Clone();
        message.InitializeRead(channelInfo);

        // When ReadRequest fails, Dispatch is skipped but the message is still written back below.
        // Only roNoResponse gives an empty 200 answer.
        if (ReadRequest(message, body, channelInfo) && Dispatch(message, channelInfo) == ResponseOptions.roNoResponse)
        {
          response.HttpCode = HttpStatusCode.OK;
          return;
        }

        // An exception message gets 500 only with SendExceptionsAs500; otherwise it goes out as
        // 200 in the message's own format.
        response.HttpCode = (SendExceptionsAs500 && message.MessageType == MessageType.Exception) ? HttpStatusCode.InternalServerError : HttpStatusCode.OK;
        response.ContentType = message.ContentType;
        // A BeforeSendStream handler may replace the reply, so the reply is taken as a stream
        // first and only then copied out.
        if (HasBeforeSendStream)
        {
          var reply = message.GetStream();
          TriggerBeforeSendStream(ref reply);
          StreamHelpers.CopyStreamToStream(reply, responseData);
        }
        else
        {
          message.WriteToStream(responseData);
        }
      }
      catch (HttpRequestInvalidException ex)
      {
        SendError(response, responseData, ex.ErrorCode, ex.ErrorMessage);
      }
      catch (Exception ex)
      {
        SendError(response, responseData, HttpStatusCode.InternalServerError, ex.Message);
      }
    }

    private void ProcessOtherRequest(string name, IHttpRequest request, IHttpResponse response, Stream responseData)
    {
      // "/" gets the info page only with ServeInfoPage; otherwise it falls through to 404.
      if (name == "" && ServeInfoPage)
      {
        SendText(response, responseData, HttpContentTypes.HTML, HtmlServerInfo.GetServerInfo(Assembly.GetEntryAssembly(), Dispatchers, ExtendedDispatchers, "/"));
        return;
      }

      if (name == "favicon.ico")
      {
        response.HttpCode = HttpStatusCode.OK;
        response.ContentType = HttpContentTypes.ICON;
        using (var icon = typeof(HttpServerChannel).Assembly.GetManifestResourceStream("BranoMex.SDK.Server.Resources.BranoMex.SDK.ico"))
          StreamHelpers.CopyStreamToStream(icon, responseData);
        return;
      }

      if (name == "rodl" && ServeRodl && request.Method == "GET")
      {
        SendRodl(request, response, responseData, null);
        return;
      }

      // Policy files are served only when the policy type is not AllowNone. With Custom and no
      // handler attached, the allow-all text is still sent.
      if ((name == "clientaccesspolicy.xml" || name == "crossdomain.xml") && SendClientAccessPolicyXml != ClientAccessPolicyType.AllowNone)
      {
        var policy = name == "crossdomain.xml" ? CROSS_DOMAIN_ALLOW_ALL : CLIENT_ACCESS_POLICY_ALLOW_ALL;
        if (SendClientAccessPolicyXml == ClientAccessPolicyType.Custom)
        {
          var args = new ClientAccessPolicyEventArgs { Policy = policy };
          var handler = OnGetClientAccessPolicy;
          if (handler != null)
            handler(this, args);
          policy = args.Policy;
        }
        SendText(response, responseData, HttpContentTypes.XML, policy);
        return;
      }

      SendError(response, responseData, HttpStatusCode.NotFound, String.Format("No dispatcher configured for '{0}'.", name));
    }

    private void SendRodl(IHttpRequest request, IHttpResponse response, Stream responseData, MessageDispatcher dispatcher)
    {
      var rodl = RodlResource.GetSystemRodl();
      var handler = OnGetRodl;
      if (handler != null)
      {
        var args = new RodlEventArgs(request, rodl);
        handler(this, args);
        rodl = args.Rodl;
      }
      response.HttpCode = HttpStatusCode.OK;
      response.ContentType = HttpContentTypes.XML;

      // A message that converts RODLs (for example to WSDL) answers in its own format; the
      // "service" query value names the target format.
      var converter = dispatcher != null ? dispatcher.Message as IRodlConverter : null;
      if (converter != null)
      {
        string contentType;
        var converted = converter.Convert(rodl, request.GetQueryString("service"), out contentType);
        rodl.Close();
        if (!String.IsNullOrEmpty(contentType))
          response.ContentType = contentType;
        rodl = converted;
        rodl.Position = 0;
      }
      // Whichever stream is current, the original or the converted one, is disposed after copying.
      using (rodl)
        StreamHelpers.CopyStreamToStream(rodl, responseData);
    }

    private static void SendText(IHttpResponse response, Stream responseData, string contentType, string text)
    {
      response.HttpCode = HttpStatusCode.OK;
      response.ContentType = contentType;
      var bytes = Encoding.UTF8.GetBytes(text);
      responseData.Write(bytes, 0, bytes.Length);
    }

    private static void SendError(IHttpResponse response, Stream responseData, HttpStatusCode code, string message)
    {
      // Errors are plain text, such as "500 No dispatcher configured for 'x'.".
      if (responseData.CanSeek)
        responseData.SetLength(0);
      response.HttpCode = code;
      response.ContentType = HttpContentTypes.PLAIN_TEXT;
      var bytes = Encoding.UTF8.GetBytes((int)code + " " + message);
      responseData.Write(bytes, 0, bytes.Length);
    }

    private const string CLIENT_ACCESS_POLICY_ALLOW_ALL =
      "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<access-policy>\r\n  <cross-domain-access>\r\n    <policy>\r\n" +
      "      <allow-from http-request-headers=\"*\">\r\n        <domain uri=\"*\"/>\r\n      </allow-from>\r\n" +
      "      <grant-to>\r\n        <resource path=\"/\" include-subpaths=\"true\"/>\r\n      </grant-to>\r\n" +
      "    </policy>\r\n  </cross-domain-access>\r\n</access-policy>";

    private const string CROSS_DOMAIN_ALLOW_ALL =
      "<?xml version=\"1.0\"?>\r\n<cross-domain-policy>\r\n  <allow-access-from domain=\"*\"/>\r\n" +
      "  <allow-http-request-headers-from domain=\"*\" headers=\"*\"/>\r\n</cross-domain-policy>";
  }

  /// <summary>
  /// The extended dispatchers (HTTP API, JavaScript, REST) registered with an HTTP channel.
  /// </summary>
  public class HttpDispatchers : System.Collections.ObjectModel.Collection<IHttpDispatcher>
  {
    /// <summary>
    /// Returns the first dispatcher, in registration order, whose CanHandlePath accepts the path,
    /// or null when none does.
    /// </summary>
    public IHttpDispatcher GetDispatcher(string path)
    {
      foreach (var dispatcher in this)
      {
        if (dispatcher.CanHandlePath(path))
          return dispatcher;
      }
      return null;
    }
  }

  /// <summary>
  /// Limits of an HTTP channel: with EnforceSecurity a request larger than MaxRequestSize is
  /// refused before it is read.
  /// </summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class HttpSecurityOptions
  {
    public HttpSecurityOptions()
    {
      // 5242880 is 5 × 1024 × 1024 bytes (5 MiB); it must match the DefaultValue of
      // MaxRequestSize.
      MaxRequestSize = 5242880;
    }

    [DefaultValue(false)]
    public bool EnforceSecurity { get; set; }

    [DefaultValue(5242880)]
    public long MaxRequestSize { get; set; }

    public void ThrowMessageSizeExceededException(long size)
    {
      throw new HttpRequestInvalidException(HttpStatusCode.RequestEntityTooLarge,
        String.Format("Request of {0} bytes exceeds the maximum of {1} bytes.", size, MaxRequestSize));
    }
  }
}
