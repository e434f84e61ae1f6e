using System.ComponentModel;
using System.Drawing;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A two-way TCP server channel with server push (the peer of IpSuperTcpClientChannel) on the
  /// socket library; NetworkServer makes it for the configuration's channel type.
  /// </summary>
  [ToolboxBitmap(typeof(ServerChannel), "Glyphs.IpSuperTcpServerChannel.bmp")]
  [ServerChannel]
  [DefaultClientChannel(typeof(IpSuperTcpClientChannel))]
  [DefaultProperty("Port")]
  public class IpSuperTcpServerChannel : SuperTcpServerChannel
  {
  }
}
