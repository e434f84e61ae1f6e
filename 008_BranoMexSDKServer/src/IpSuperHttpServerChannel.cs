using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using BranoMex.InternetPack;
using BranoMex.InternetPack.Http;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A long-poll HTTP server channel with server push (the peer of IpSuperHttpClientChannel) on the
  /// socket library: every POST is a super HTTP request whose answer the connection's thread
  /// waits for; with ServePlainHttpRequests other requests (GET info page, RODL) are served as by
  /// the plain HTTP channel.
  /// </summary>
  [ToolboxBitmap(typeof(ServerChannel), "Glyphs.IpSuperHttpServerChannel.bmp")]
  [ServerChannel]
  [DefaultClientChannel(typeof(IpSuperHttpClientChannel))]
  [DefaultProperty("Port")]
  public class IpSuperHttpServerChannel : SuperHttpServerChannel
  {
    private ConnectionServer fServer;

    [DefaultValue(8099)]
    public int Port { get; set; } = 8099;

    [DefaultValue(false)]
    public bool ServePlainHttpRequests { get; set; }

    protected override void OpenHttpChannel()
    {
      var server = new ConnectionServer(ServeConnection, "SuperHttp channel");
      server.Port = Port;
      server.Open();
      fServer = server;
    }

    protected override void CloseHttpChannel()
    {
      var server = fServer;
      fServer = null;
      if (server != null)
        server.Close();
    }

    protected override void SendResponse(IServerChannelInfo channelInfo, byte[] data, HttpHeaders headers, SuperHttpServerResponse userData)
    {
      var request = (SuperHttpRequestInfo)channelInfo;
      request.Reply = data;
      request.Answered.Set();
    }

    /// <summary>A body one of the channel's messages knows as its own (a plain HTTP client's request).</summary>
    private bool IsPlainMessage(byte[] body)
    {
      var text = System.Text.Encoding.UTF8.GetString(body, 0, Math.Min(100, body.Length));
      foreach (var dispatcher in Dispatchers)
        if (dispatcher.Enabled && dispatcher.Message != null && dispatcher.Message.Validate(text))
          return true;
      return false;
    }

    /// <summary>With ServePlainHttpRequests a POST that is no super HTTP request (a plain HTTP client's message) is answered as by the HTTP channel.</summary>
    protected override bool ProcessUnknownHttpRequest(IServerChannelInfo channelInfo, HttpHeaders headers, string path, byte[] data)
    {
      if (!ServePlainHttpRequests)
        return false;
      var info = (SuperHttpRequestInfo)channelInfo;
      using (var output = new MemoryStream())
      {
        ProcessHttpRequest(info, info, info, new MemoryStream(data), output);
        SendResponse(info, output.ToArray(), headers, null);
      }
      return true;
    }

    private void ServeConnection(Connection connection)
    {
      try
      {
        connection.TimeoutEnabled = false;
        var requestHeaders = new HttpHeaders();
        while (requestHeaders.ReadFromConnection(connection))
        {
          var length = (int)requestHeaders.ContentLength;
          var body = new byte[Math.Max(length, 0)];
          if (connection.Receive(body, 0, body.Length) != body.Length)
            break;
          var info = new SuperHttpRequestInfo(this, connection, requestHeaders);
          byte[] output;
          if (requestHeaders.RequestType == "POST" && !(ServePlainHttpRequests && IsPlainMessage(body)))
          {
            ProcessRequest(info, requestHeaders, requestHeaders.RequestPath, body, null);
            info.Answered.WaitOne();
            output = info.Reply ?? new byte[0];
            if (String.IsNullOrEmpty(info.ResponseHeaders.ContentType))
              info.ResponseHeaders.ContentType = "application/octet-stream";
          }
          else if (ServePlainHttpRequests)
          {
            using (var stream = new MemoryStream())
            {
              ProcessHttpRequest(info, info, info, new MemoryStream(body), stream);
              output = stream.ToArray();
            }
          }
          else
          {
            info.HttpCode = System.Net.HttpStatusCode.NotFound;
            output = new byte[0];
          }

          var keepAlive = requestHeaders.KeepAlive;
          var responseHeaders = info.ResponseHeaders;
          responseHeaders.SetResponseHeader("1.1", (int)info.HttpCode, info.HttpCode.ToString());
          responseHeaders.ContentLength = output.Length;
          responseHeaders.SetHeaderValue("Connection", keepAlive ? "keep-alive" : "close");
          responseHeaders.WriteToConnection(connection);
          connection.Send(output, 0, output.Length);
          if (!keepAlive)
            break;
          requestHeaders = new HttpHeaders();
        }
      }
      catch (Exception)
      {
        // The client went away or sent no HTTP.
      }
      finally
      {
        connection.Close();
      }
    }

    /// <summary>One request of the channel, and the answer its connection waits for.</summary>
    private class SuperHttpRequestInfo : IpHttpServerChannel.IpHttpServerChannelInfo
    {
      public SuperHttpRequestInfo(ServerChannel serverChannel, Connection connection, HttpHeaders requestHeaders)
        : base(serverChannel, connection, requestHeaders)
      {
      }

      public readonly ManualResetEvent Answered = new ManualResetEvent(false);
      public byte[] Reply;
    }
  }
}
