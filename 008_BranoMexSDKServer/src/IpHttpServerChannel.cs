using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BranoMex.InternetPack;
using BranoMex.InternetPack.Http;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The HTTP server channel on the socket library: listens on Port, reads each request of a
  /// (kept-alive) connection with HttpHeaders, answers it through
  /// HttpServerChannel.ProcessHttpRequest, and speaks TLS when SslOptions is enabled.
  /// </summary>
  [ToolboxBitmap(typeof(ServerChannel), "Glyphs.IpHttpServerChannel.bmp")]
  [ServerChannel]
  [DefaultClientChannel(typeof(IpHttpClientChannel))]
  [DefaultProperty("Port")]
  public class IpHttpServerChannel : HttpServerChannel, ISecureConnectionChannel
  {
    private const int DEFAULT_PORT = 8099;
    private readonly SslConnectionFactory fSslOptions = new SslConnectionFactory();
    private readonly System.Collections.Generic.List<Connection> fConnections = new System.Collections.Generic.List<Connection>();
    private ConnectionServer fServer;

    public IpHttpServerChannel()
    {
      Port = DEFAULT_PORT;
    }

    [DefaultValue(DEFAULT_PORT)]
    public int Port { get; set; }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public SslConnectionFactory SslOptions
    {
      get { return fSslOptions; }
    }

    protected override void DoOpen()
    {
      var server = new ConnectionServer(ServeConnection);
      server.Port = Port;
      server.Open();
      // fServer is set only once Open succeeded.
      fServer = server;
    }

    protected override void DoClose()
    {
      var server = fServer;
      fServer = null;
      if (server != null)
        server.Close();

      // Kept-alive connections are closed too, so no request is taken after the channel closed.
      Connection[] connections;
      // The list is copied under the lock and closed outside it, because each ServeConnection
      // takes the same lock in its finally.
      lock (fConnections)
        connections = fConnections.ToArray();
      foreach (var connection in connections)
        connection.Close();
    }

    private void ServeConnection(Connection connection)
    {
      // The connection is registered so DoClose can close it. The finally below removes it even
      // when serving fails.
      lock (fConnections)
        fConnections.Add(connection);
      try
      {
        // The TLS handshake comes before any header is read, and all later reads and writes go
        // through the replaced stream.
        if (fSslOptions.Enabled)
          connection.ReplaceStream(fSslOptions.AuthenticateAsServer(connection));

        var requestHeaders = new HttpHeaders();
        while (requestHeaders.ReadFromConnection(connection))
        {
          var length = requestHeaders.ContentLength;
          // A BoundIncomingStream reads at most Content-Length bytes, so the next request on the
          // connection starts right after this body. A missing or zero length gives an empty body.
          Stream body = length > 0 ? (Stream)new BoundIncomingStream(connection, (int)length) : new MemoryStream();
          var info = new IpHttpServerChannelInfo(this, connection, requestHeaders);
          using (var output = new MemoryStream())
          {
            // The answer is buffered so its length is known for Content-Length before the headers
            // go out.
            ProcessHttpRequest(info, info, info, body, output);
            // Whatever the request body held beyond what was read is skipped.
            StreamHelpers.CopyStreamToStream(body, Stream.Null);

            var keepAlive = requestHeaders.KeepAlive;
            var responseHeaders = info.ResponseHeaders;
            // The reason phrase is the enum name, for example "404 NotFound".
            responseHeaders.SetResponseHeader("1.1", (int)info.HttpCode, info.HttpCode.ToString());
            responseHeaders.ContentLength = output.Length;
            responseHeaders.SetHeaderValue("Connection", keepAlive ? "keep-alive" : "close");
            responseHeaders.WriteToConnection(connection);
            connection.Send(output.GetBuffer(), 0, (int)output.Length);
            if (!keepAlive)
              break;
          }
          // Each request gets fresh headers so nothing from the previous request carries over.
          requestHeaders = new HttpHeaders();
        }
      }
      catch (Exception)
      {
        // The client went away or sent no HTTP.
      }
      finally
      {
        lock (fConnections)
          fConnections.Remove(connection);
        connection.Close();
      }
    }

    /// <summary>
    /// One request of an IpHttpServerChannel: its headers, and the status and headers of the
    /// answer.
    /// </summary>
    public class IpHttpServerChannelInfo : IpServerChannelInfo, IHttpRequest, IHttpHeader, IHttpResponse
    {
      private readonly HttpHeaders fRequestHeaders;
      private readonly HttpHeaders fResponseHeaders = new HttpHeaders();
      private readonly ResponseHeader fResponseHeader;
      private bool fAreCredentialsDecoded;
      private string fAuthUsername;
      private string fAuthPassword;

      public IpHttpServerChannelInfo(ServerChannel serverChannel, Connection connection, HttpHeaders requestHeaders)
        : base(serverChannel, connection)
      {
        fRequestHeaders = requestHeaders;
        fResponseHeader = new ResponseHeader(fResponseHeaders);
        // A request is answered 200 unless processing sets another code.
        HttpCode = HttpStatusCode.OK;
      }

      public HttpHeaders RequestHeaders
      {
        get { return fRequestHeaders; }
      }

      public HttpHeaders ResponseHeaders
      {
        get { return fResponseHeaders; }
      }

      private void DecodeCredentials()
      {
        // Authorization is decoded once, on the first read of AuthUsername or AuthPassword.
        if (fAreCredentialsDecoded)
          return;
        HttpHelpers.DecodeBasicAuthCredentials(fRequestHeaders.GetHeaderValue("Authorization"), out fAuthUsername, out fAuthPassword);
        fAreCredentialsDecoded = true;
      }

      #region IHttpRequest

      public IHttpHeader Header
      {
        get { return this; }
      }

      public string Method
      {
        get { return fRequestHeaders.RequestType; }
      }

      public string TargetUrl
      {
        get { return fRequestHeaders.RequestPath; }
        set { }
      }

      string IHttpRequest.ContentType
      {
        get { return fRequestHeaders.ContentType; }
      }

      public string QueryString
      {
        get
        {
          var path = fRequestHeaders.RequestPath ?? "";
          var start = path.IndexOf('?');
          // Null when there is no '?'; "" when '?' ends the path.
          return start > -1 ? path.Substring(start + 1) : null;
        }
      }

      public string GetQueryString(string name)
      {
        var query = QueryString;
        // Null when there is no query or the name is absent.
        return query == null ? null : System.Web.HttpUtility.ParseQueryString(query)[name];
      }

      public bool UsesAuthentication
      {
        get { return !String.IsNullOrEmpty(AuthUsername); }
        set { }
      }

      public string AuthUsername
      {
        get { DecodeCredentials(); return fAuthUsername; }
        set { }
      }

      public string AuthPassword
      {
        get { DecodeCredentials(); return fAuthPassword; }
        set { }
      }

      #endregion

      /// <summary>
      /// This indexer reads and writes request headers. Response headers go through
      /// IHttpResponse.Header into fResponseHeaders, which ServeConnection sends.
      /// </summary>
      string IHttpHeader.this[string name]
      {
        get { return fRequestHeaders.GetHeaderValue(name); }
        set { fRequestHeaders.SetHeaderValue(name, value); }
      }

      #region IHttpResponse

      IHttpHeader IHttpResponse.Header
      {
        get { return fResponseHeader; }
      }

      public HttpStatusCode HttpCode { get; set; }

      string IHttpResponse.ContentType
      {
        get { return fResponseHeaders.ContentType; }
        set { fResponseHeaders.ContentType = value; }
      }

      #endregion

      private class ResponseHeader : IHttpHeader
      {
        private readonly HttpHeaders fHeaders;

        public ResponseHeader(HttpHeaders headers)
        {
          fHeaders = headers;
        }

        public string this[string name]
        {
          get { return fHeaders.GetHeaderValue(name); }
          set { fHeaders.SetHeaderValue(name, value); }
        }
      }
    }
  }
}
