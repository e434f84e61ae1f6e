using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The in-process server channel that a LocalClientChannel calls directly: each request stream
  /// is answered by the services of this process, with no transport at all.
  /// </summary>
  [ToolboxBitmap(typeof(ServerChannel), "Glyphs.LocalServerChannel.bmp")]
  [ServerChannel]
  [DefaultClientChannel(typeof(LocalClientChannel))]
  public class LocalServerChannel : ServerChannel, ILocalDispatch
  {
    private readonly LocalServerChannelInfo fInfo;

    public LocalServerChannel()
    {
      fInfo = new LocalServerChannelInfo(this);
      if (Dispatchers.Count == 0)
        Dispatchers.Add(new MessageDispatcher("bin", new BinMessage()));
    }

    /// <summary>A reply is always handed back; a call that sends none gives an empty stream.</summary>
    public Stream Dispatch(Stream request)
    {
      return DispatchStream(request, fInfo, Guid.Empty) ?? new MemoryStream();
    }

    protected override void DoOpen()
    {
    }

    protected override void DoClose()
    {
    }

    private class LocalServerChannelInfo : ServerChannelInfo
    {
      public LocalServerChannelInfo(ServerChannel serverChannel)
        : base(serverChannel)
      {
      }
    }
  }
}
