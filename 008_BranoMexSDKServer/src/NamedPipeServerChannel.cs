using System;
using System.ComponentModel;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A server channel over a named pipe (the peer of NamedPipeClientChannel). NetworkServer makes it for the configuration's channel type; its transport comes with
  /// the issue of the other channels, and until then opening it fails with NotSupportedException.
  /// </summary>
  public class NamedPipeServerChannel : ServerChannel
  {
    [DefaultValue("DefaultServer")]
    public string Path { get; set; } = "DefaultServer";

    [DefaultValue(".")]
    public string Server { get; set; } = ".";

    protected override void DoOpen()
    {
      throw new NotSupportedException("The NamedPipeServerChannel transport is not available in this build; use the SysHttp or Http channel.");
    }

    protected override void DoClose()
    {
    }
  }
}
