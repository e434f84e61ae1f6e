using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using BranoMex.InternetPack;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A server channel over plain TCP (the peer of IpTcpClientChannel) on the socket library: each
  /// request on a (kept-alive) connection is its length as 4 big-endian bytes and the message, and
  /// so is the reply; a request of just "RODL" is answered with the RODL.
  /// </summary>
  [ToolboxBitmap(typeof(ServerChannel), "Glyphs.IpTcpServerChannel.bmp")]
  [ServerChannel]
  [DefaultClientChannel(typeof(IpTcpClientChannel))]
  [DefaultProperty("Port")]
  public class IpTcpServerChannel : ServerChannel, ISecureConnectionChannel
  {
    private readonly SslConnectionFactory fSslOptions = new SslConnectionFactory();
    private ConnectionServer fServer;

    [DefaultValue(8090)]
    public int Port { get; set; } = 8090;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public SslConnectionFactory SslOptions
    {
      get { return fSslOptions; }
    }

    protected override void DoOpen()
    {
      var server = new ConnectionServer(ServeConnection, "Tcp channel");
      server.Port = Port;
      server.Open();
      fServer = server;
    }

    protected override void DoClose()
    {
      var server = fServer;
      fServer = null;
      if (server != null)
        server.Close();
    }

    private void ServeConnection(Connection connection)
    {
      try
      {
        if (fSslOptions.Enabled)
          connection.ReplaceStream(fSslOptions.AuthenticateAsServer(connection));
        connection.TimeoutEnabled = false;
        var info = new IpServerChannelInfo(this, connection);
        var buffer = new byte[4];
        while (connection.Receive(buffer, 0, 4) == 4)
        {
          var length = BinHelpers.Int32FromBigEndianBuffer(buffer);
          var request = new byte[length];
          if (connection.Receive(request, 0, length) != length)
            break;
          using (var reply = DispatchStream(new MemoryStream(request), info, Guid.Empty) ?? new MemoryStream())
          {
            var data = StreamHelpers.StreamToBuffer(reply);
            BinHelpers.Int32ToBigEndianBuffer(data.Length, buffer);
            connection.Send(buffer, 0, 4);
            connection.Send(data, 0, data.Length);
          }
        }
      }
      catch (Exception)
      {
        // The client went away or sent no request.
      }
      finally
      {
        connection.Close();
      }
    }
  }
}
