namespace BranoMex.SDK
{
  using System;
  using System.IO;
  using System.Threading;
  using BranoMex.SDK.Exceptions;

  /// <summary>A request sent over a super HTTP channel that waits for its reply.</summary>
  public class SuperHttpClientWaitingRequest
  {
    private readonly ManualResetEvent fWaitHandle = new ManualResetEvent(false);

    public ManualResetEvent WaitHandle
    {
      get { return fWaitHandle; }
    }

    public MemoryStream Response { get; set; }

    /// <summary>Error code from the server when no Response came: 0 invalid client id, 1 queue full.</summary>
    public int Error { get; set; } = -1;
  }

  /// <summary>
  /// The waiting side of the super HTTP protocol. Every client request body is the 16-byte client
  /// id and a kind byte, then the kind's data. Hello is answered by [Hello][largest package the
  /// server accepts, 4 bytes little-endian][1: reconnect notifications supported]. A Package
  /// request ([id, 4 bytes LE][message]) is answered at once, by [AsyncWait] or
  /// [Error][id][code]; its reply comes later through the waiting thread. The waiting thread
  /// keeps one AsyncWait request open, which the server answers when it has something, or after a
  /// while with a bare [AsyncWait]: a run of [Package][id][length, 4 bytes LE][data] (a reply to
  /// request id, or an event when id is 0 or less) and [Error][id][code] entries. [Goodbye] ends
  /// the channel.
  /// </summary>
  public abstract partial class SuperHttpClientChannelWorker
  {
    private static int ReadInt32(byte[] buffer, int offset)
    {
      return buffer[offset] | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16) | (buffer[offset + 3] << 24);
    }

    private void MainChannelLoop()
    {
      try
      {
        var hello = CreateRequestTemplate();
        hello[16] = SuperHttpPackageKind.Hello;
        var reply = DispatchRequest(true, hello, fHttpTimeout);
        if (reply == null || reply.Length < 5 || reply[0] != SuperHttpPackageKind.Hello)
          throw new SuperChannelException("Invalid reply to the super HTTP hello");
        fRemoteMaxPackageSize = ReadInt32(reply, 1);
        fIsReconnectNotificationSupported = reply.Length > 5 && reply[5] != 0;
        fListenerException = null;
        fIsConnected = true;
      }
      catch (Exception e)
      {
        fListenerException = e;
        fIsConnected = false;
        fConnectWait.Set();
        return;
      }
      fConnectWait.Set();

      while (!fStop)
      {
        byte[] reply;
        try
        {
          var wait = CreateRequestTemplate();
          wait[16] = SuperHttpPackageKind.AsyncWait;
          reply = DispatchRequest(true, wait, fRequestTimeout + fHttpTimeout);
        }
        catch (Exception e)
        {
          if (fStop)
            break;
          // The waiting connection broke: a new one after a pause.
          fListenerException = e;
          Thread.Sleep(DefaultReconnectTimeout);
          try
          {
            ResetConnection(true);
          }
          catch (Exception)
          {
          }
          continue;
        }
        if (reply != null && reply.Length > 0 && reply[0] == SuperHttpPackageKind.Goodbye)
          break;
        ProcessWaitReply(reply);
      }
      fIsConnected = false;
    }

    private void ProcessWaitReply(byte[] reply)
    {
      int position = 0;
      while (reply != null && position + 5 <= reply.Length)
      {
        byte kind = reply[position];
        int id = ReadInt32(reply, position + 1);
        position += 5;
        if (kind == SuperHttpPackageKind.Package)
        {
          if (position + 4 > reply.Length)
            return;
          int length = ReadInt32(reply, position);
          position += 4;
          if (length < 0 || position + length > reply.Length)
            return;
          var data = new byte[length];
          Array.Copy(reply, position, data, 0, length);
          position += length;
          if (id > 0)
            ProcessResponse(id, new MemoryStream(data));
          else
          {
            try
            {
              ProcessEvent(data, 0);
            }
            catch (Exception)
            {
            }
          }
        }
        else if (kind == SuperHttpPackageKind.Error)
        {
          if (position >= reply.Length)
            return;
          byte code = reply[position++];
          lock (fWaitingRequests)
          {
            SuperHttpClientWaitingRequest waitingRequest;
            if (fWaitingRequests.TryGetValue(id, out waitingRequest))
            {
              waitingRequest.Error = code;
              waitingRequest.WaitHandle.Set();
            }
          }
        }
        else
          return;
      }
    }
  }
}
