using System;
using System.ComponentModel;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A long-poll HTTP server channel with server push (the peer of IpSuperHttpClientChannel). NetworkServer makes it for the configuration's channel type; its transport comes with
  /// the issue of the other channels, and until then opening it fails with NotSupportedException.
  /// </summary>
  public class IpSuperHttpServerChannel : HttpServerChannel
  {
    [DefaultValue(8099)]
    public int Port { get; set; } = 8099;

    [DefaultValue(false)]
    public bool ServePlainHttpRequests { get; set; }

    protected override void DoOpen()
    {
      throw new NotSupportedException("The IpSuperHttpServerChannel transport is not available in this build; use the SysHttp or Http channel.");
    }

    protected override void DoClose()
    {
    }
  }
}
