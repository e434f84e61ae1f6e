using System;
using System.ComponentModel;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A server channel over plain TCP (the messages of IpTcpClientChannel). NetworkServer makes it for the configuration's channel type; its transport comes with
  /// the issue of the other channels, and until then opening it fails with NotSupportedException.
  /// </summary>
  public class IpTcpServerChannel : ServerChannel
  {
    [DefaultValue(8090)]
    public int Port { get; set; } = 8090;

    protected override void DoOpen()
    {
      throw new NotSupportedException("The IpTcpServerChannel transport is not available in this build; use the SysHttp or Http channel.");
    }

    protected override void DoClose()
    {
    }
  }
}
