using System;
using System.ComponentModel;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A two-way TCP server channel with server push (the peer of IpSuperTcpClientChannel). NetworkServer makes it for the configuration's channel type; its transport comes with
  /// the issue of the other channels, and until then opening it fails with NotSupportedException.
  /// </summary>
  public class IpSuperTcpServerChannel : ServerChannel
  {
    [DefaultValue(8095)]
    public int Port { get; set; } = 8095;

    protected override void DoOpen()
    {
      throw new NotSupportedException("The IpSuperTcpServerChannel transport is not available in this build; use the SysHttp or Http channel.");
    }

    protected override void DoClose()
    {
    }
  }
}
