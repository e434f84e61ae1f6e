using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// A server channel over a named pipe (the peer of NamedPipeClientChannel): each connection
  /// carries one request, its length as 4 bytes and the message, and is answered the same way; a
  /// request of 4 zero bytes asks for the RODL. NetworkByteOrder (as the client's default) gives the
  /// lengths big-endian.
  /// </summary>
  [ToolboxBitmap(typeof(ServerChannel), "Glyphs.NamedPipeServerChannel.bmp")]
  [ServerChannel]
  [DefaultClientChannel(typeof(NamedPipeClientChannel))]
  [DefaultProperty("Path")]
  public class NamedPipeServerChannel : ServerChannel
  {
    private volatile bool fListening;
    private Thread fThread;

    [DefaultValue("DefaultServer")]
    public string Path { get; set; } = "DefaultServer";

    /// <summary>The machine of the pipe; a server listens on its own.</summary>
    [DefaultValue(".")]
    public string Server { get; set; } = ".";

    [DefaultValue(true)]
    public bool NetworkByteOrder { get; set; } = true;

    protected override void DoOpen()
    {
      fListening = true;
      fThread = new Thread(Listen) { IsBackground = true, Name = "NamedPipe channel " + Path };
      fThread.Start();
    }

    protected override void DoClose()
    {
      fListening = false;
      // The listener waits for a connection; one from here lets it see the end.
      try
      {
        using (var wake = new NamedPipeClientStream(".", Path, PipeDirection.InOut))
          wake.Connect(1000);
      }
      catch (Exception)
      {
      }
      fThread = null;
    }

    private void Listen()
    {
      NamedPipeServerStream pipe = null;
      while (fListening)
      {
        try
        {
          if (pipe == null)
            pipe = NewPipe();
          pipe.WaitForConnection();
        }
        catch (Exception)
        {
          if (pipe != null)
            pipe.Dispose();
          pipe = null;
          if (!fListening)
            return;
          Thread.Sleep(100);
          continue;
        }
        var connected = pipe;
        if (!fListening)
        {
          connected.Dispose();
          return;
        }
        // The next instance is made before this one can end, so that the pipe name never stops
        // listening while a client connects.
        try
        {
          pipe = NewPipe();
        }
        catch (Exception)
        {
          pipe = null;
        }
        System.Threading.ThreadPool.QueueUserWorkItem(s => ServeConnection(connected));
      }
      if (pipe != null)
        pipe.Dispose();
    }

    private NamedPipeServerStream NewPipe()
    {
      return new NamedPipeServerStream(Path, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
    }

    private void ServeConnection(NamedPipeServerStream pipe)
    {
      try
      {
        var buffer = new byte[4];
        if (!ReadFully(pipe, buffer, 4))
          return;
        var length = NetworkByteOrder ? BinHelpers.Int32FromBigEndianBuffer(buffer) : BinHelpers.Int32FromBuffer(buffer);
        var request = new byte[length];
        if (!ReadFully(pipe, request, length))
          return;
        Stream reply;
        if (length == 4 && BitConverter.ToInt32(request, 0) == 0)
          reply = RodlResource.GetSystemRodl();
        else
          reply = DispatchStream(new MemoryStream(request), new NamedPipeServerChannelInfo(this), Guid.Empty) ?? new MemoryStream();
        using (reply)
        {
          var data = StreamHelpers.StreamToBuffer(reply);
          if (NetworkByteOrder)
            BinHelpers.Int32ToBigEndianBuffer(data.Length, buffer);
          else
            BinHelpers.Int32ToBuffer(data.Length, buffer);
          pipe.Write(buffer, 0, 4);
          pipe.Write(data, 0, data.Length);
          pipe.Flush();
          // The pipe stays open until the client has read the reply and closed its end.
          pipe.Read(buffer, 0, 1);
        }
      }
      catch (Exception)
      {
        // The client went away.
      }
      finally
      {
        pipe.Dispose();
      }
    }

    private static bool ReadFully(Stream stream, byte[] buffer, int count)
    {
      int total = 0;
      while (total < count)
      {
        int read = stream.Read(buffer, total, count - total);
        if (read <= 0)
          return false;
        total += read;
      }
      return true;
    }

    private class NamedPipeServerChannelInfo : ServerChannelInfo
    {
      public NamedPipeServerChannelInfo(ServerChannel serverChannel)
        : base(serverChannel)
      {
      }
    }
  }
}
