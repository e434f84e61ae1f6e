using System;
using System.ComponentModel;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A long-poll HTTP server channel with server push, on HttpListener. NetworkServer makes it for the configuration's channel type; its transport comes with
  /// the issue of the other channels, and until then opening it fails with NotSupportedException.
  /// </summary>
  public class HttpSysSuperHttpServerChannel : HttpServerChannel
  {
    private readonly System.Collections.Generic.List<HttpSysBinding> fBindings = new System.Collections.Generic.List<HttpSysBinding>();

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public System.Collections.Generic.List<HttpSysBinding> Bindings
    {
      get { return fBindings; }
    }

    protected override void DoOpen()
    {
      throw new NotSupportedException("The HttpSysSuperHttpServerChannel transport is not available in this build; use the SysHttp or Http channel.");
    }

    protected override void DoClose()
    {
    }
  }
}
