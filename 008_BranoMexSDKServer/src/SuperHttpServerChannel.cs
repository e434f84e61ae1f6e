using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BranoMex.InternetPack.Http;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The server end of the super HTTP protocol (see 007's SuperHttpClientChannelWorker): each
  /// client posts its 16-byte id, a kind byte and the kind's data. Hello opens the client's
  /// SuperHttpServerConnection; a Package is answered at once with AsyncWait and run on the
  /// thread pool; its reply and the client's events wait in the connection until an AsyncWait
  /// request takes them, or that request is answered empty after WaitTimeout. The transport
  /// (SendResponse) belongs to the subclass.
  /// </summary>
  public abstract class SuperHttpServerChannel : HttpServerChannel
  {
    private const int DEFAULT_WAIT_TIMEOUT = 30000;
    protected const string DEFAULT_SERVER_NAME = "Remoting SDK for .NET HTTP Server";
    private readonly Dictionary<Guid, SuperHttpServerConnection> fConnections = new Dictionary<Guid, SuperHttpServerConnection>();
    private Timer fTimer;

    protected SuperHttpServerChannel()
    {
      MaxPackageSize = 10 * 1024 * 1024;
      WaitTimeout = DEFAULT_WAIT_TIMEOUT;
    }

    /// <summary>The largest request a client may send; a larger one is refused.</summary>
    [System.ComponentModel.DefaultValue(10 * 1024 * 1024)]
    public int MaxPackageSize { get; set; }

    /// <summary>Milliseconds a waiting request is held open before it is answered empty.</summary>
    [System.ComponentModel.DefaultValue(DEFAULT_WAIT_TIMEOUT)]
    public int WaitTimeout { get; set; }

    /// <summary>The name the server gives of itself.</summary>
    [System.ComponentModel.DefaultValue(DEFAULT_SERVER_NAME)]
    public virtual string ServerName { get; set; } = DEFAULT_SERVER_NAME;

    protected abstract void SendResponse(IServerChannelInfo channelInfo, byte[] data, HttpHeaders headers, SuperHttpServerResponse userData);
    protected abstract void OpenHttpChannel();
    protected abstract void CloseHttpChannel();

    /// <summary>
    /// A request that is no super HTTP package: true when the subclass served it; else it is
    /// answered empty.
    /// </summary>
    protected virtual bool ProcessUnknownHttpRequest(IServerChannelInfo channelInfo, HttpHeaders headers, string path, byte[] data)
    {
      return false;
    }

    protected override void DoOpen()
    {
      OpenHttpChannel();
      fTimer = new Timer(ExpireWaitingConnections, null, 1000, 1000);
    }

    protected override void DoClose()
    {
      var timer = fTimer;
      fTimer = null;
      if (timer != null)
        timer.Dispose();
      CloseHttpChannel();
      lock (fConnections)
      {
        foreach (var connection in fConnections.Values)
        {
          lock (connection)
            while (connection.WaitingConnections.Count > 0)
              SendResponse(connection.WaitingConnections.Dequeue().Channel, new byte[] { SuperHttpPackageKind.Goodbye }, null, null);
          UnregisterConnection(connection);
        }
        fConnections.Clear();
      }
    }

    public void ProcessRequest(IServerChannelInfo channelInfo, HttpHeaders headers, string path, byte[] data, SuperHttpServerResponse userData)
    {
      if (data.Length == 4 && data[0] == 'R' && data[1] == 'O' && data[2] == 'D' && data[3] == 'L')
      {
        using (var rodl = RodlResource.GetSystemRodl())
          SendResponse(channelInfo, Helpers.StreamHelpers.StreamToBuffer(rodl), null, userData);
        return;
      }
      if (data.Length < 17 || !SuperHttpPackageKind.IsValidKind(data[16]))
      {
        if (!ProcessUnknownHttpRequest(channelInfo, headers, path, data))
          SendResponse(channelInfo, new byte[0], null, null);
        return;
      }

      var idBytes = new byte[16];
      Array.Copy(data, idBytes, 16);
      var clientId = new Guid(idBytes);
      var kind = data[16];
      SuperHttpServerConnection connection;
      lock (fConnections)
      {
        if (!fConnections.TryGetValue(clientId, out connection) && kind == SuperHttpPackageKind.Hello)
        {
          connection = new SuperHttpServerConnection(this) { ConnectionId = clientId, SessionId = clientId };
          fConnections.Add(clientId, connection);
          var manager = Engine.MessageQueueManager;
          if (manager != null)
          {
            manager.RegisterEventDispatcher(connection);
            var handler = manager as ICustomMessageQueueHandler;
            if (handler != null)
              handler.RegisterEventRecipient(clientId);
          }
          TriggerOnConnected(channelInfo, clientId);
        }
      }
      if (connection == null)
      {
        SendResponse(channelInfo, ErrorPackage(data.Length >= 21 ? ReadInt32(data, 17) : 0, SuperHttpPackageKind.Error_InvalidClientId), null, userData);
        return;
      }
      connection.LastTalk = DateTime.UtcNow.Ticks;

      switch (kind)
      {
        case SuperHttpPackageKind.Hello:
          var hello = new byte[6];
          hello[0] = SuperHttpPackageKind.Hello;
          WriteInt32(hello, 1, MaxPackageSize);
          SendResponse(channelInfo, hello, null, userData);
          // Events queued while the client was away go out on its next wait.
          var queue = Engine.MessageQueueManager != null ? Engine.MessageQueueManager.FindMessageQueue(clientId) : null;
          if (queue != null && queue.Count > 0)
            System.Threading.ThreadPool.QueueUserWorkItem(s => connection.DispatchEvents(queue));
          break;

        case SuperHttpPackageKind.Goodbye:
          lock (fConnections)
            fConnections.Remove(clientId);
          UnregisterConnection(connection);
          SendResponse(channelInfo, new byte[] { SuperHttpPackageKind.Goodbye }, null, userData);
          break;

        case SuperHttpPackageKind.Package:
          var id = ReadInt32(data, 17);
          if (data.Length - 21 > MaxPackageSize)
          {
            SendResponse(channelInfo, ErrorPackage(id, SuperHttpPackageKind.Error_QueueFull), null, userData);
            return;
          }
          SendResponse(channelInfo, new byte[] { SuperHttpPackageKind.AsyncWait }, null, userData);
          var request = new MemoryStream(data, 21, data.Length - 21);
          System.Threading.ThreadPool.QueueUserWorkItem(s => DispatchPackage(connection, channelInfo, id, request));
          break;

        case SuperHttpPackageKind.AsyncWait:
          lock (connection)
          {
            if (connection.ResponseQueue.Count > 0)
            {
              SendResponse(channelInfo, TakeResponses(connection), null, userData);
              return;
            }
            connection.WaitingConnections.Enqueue(new SuperHttpServerConnection.WaitingConnection(channelInfo));
          }
          break;

        default:
          SendResponse(channelInfo, ErrorPackage(0, SuperHttpPackageKind.Error_UnknownOption), null, userData);
          break;
      }
    }

    private void DispatchPackage(SuperHttpServerConnection connection, IServerChannelInfo channelInfo, int id, Stream request)
    {
      try
      {
        var reply = DispatchStream(request, channelInfo, connection.SessionId);
        if (reply == null)
          return;
        var data = Helpers.StreamHelpers.StreamToBuffer(reply);
        var package = new byte[5 + data.Length];
        package[0] = SuperHttpPackageKind.Package;
        WriteInt32(package, 1, id);
        Array.Copy(data, 0, package, 5, data.Length);
        SendAsyncResponse(connection, null, package);
      }
      catch (Exception)
      {
        SendAsyncResponse(connection, null, ErrorPackage(id, SuperHttpPackageKind.Error_QueueFull));
      }
    }

    /// <summary>
    /// Hands a package ([kind][id, 4 bytes LE][data]) to the client: at once to a waiting request,
    /// else it waits for the next one.
    /// </summary>
    public void SendAsyncResponse(SuperHttpServerConnection connection, object userData, byte[] data)
    {
      if (connection.RemoteMaxPackageLength > 0 && data.Length > connection.RemoteMaxPackageLength)
        throw new BranoMex.SDK.Exceptions.SuperChannelTooLargeException(String.Format("Package must be < {0} bytes", connection.RemoteMaxPackageLength));
      IServerChannelInfo waiting = null;
      byte[] reply = null;
      lock (connection)
      {
        connection.ResponseQueue.Enqueue(new SuperHttpServerResponse { Connection = connection, ResponseData = data });
        if (connection.WaitingConnections.Count > 0)
        {
          waiting = connection.WaitingConnections.Dequeue().Channel;
          reply = TakeResponses(connection);
        }
      }
      if (waiting != null)
        SendResponse(waiting, reply, null, null);
    }

    /// <summary>A response that could not be sent goes back to the front of its connection's queue.</summary>
    public void ResponseFailed(SuperHttpServerResponse response)
    {
      var connection = response.Connection;
      if (connection == null)
        return;
      lock (connection)
      {
        response.Attempt++;
        var rest = connection.ResponseQueue.ToArray();
        connection.ResponseQueue.Clear();
        connection.ResponseQueue.Enqueue(response);
        foreach (var item in rest)
          connection.ResponseQueue.Enqueue(item);
      }
    }

    /// <summary>The queued packages as one wait reply; a Package entry carries its data length after the id.</summary>
    private static byte[] TakeResponses(SuperHttpServerConnection connection)
    {
      var output = new MemoryStream();
      while (connection.ResponseQueue.Count > 0)
      {
        var data = connection.ResponseQueue.Dequeue().ResponseData;
        output.Write(data, 0, 5);
        if (data[0] == SuperHttpPackageKind.Package)
        {
          var length = new byte[4];
          WriteInt32(length, 0, data.Length - 5);
          output.Write(length, 0, 4);
        }
        output.Write(data, 5, data.Length - 5);
      }
      return output.ToArray();
    }

    private void ExpireWaitingConnections(object state)
    {
      var limit = DateTime.UtcNow.Ticks - TimeSpan.FromMilliseconds(WaitTimeout).Ticks;
      // A client that has not talked for three waits is gone; its events stay in its queue.
      var goneLimit = DateTime.UtcNow.Ticks - TimeSpan.FromMilliseconds(3 * (long)WaitTimeout).Ticks;
      var expired = new List<IServerChannelInfo>();
      var gone = new List<SuperHttpServerConnection>();
      lock (fConnections)
      {
        foreach (var connection in fConnections.Values)
        {
          lock (connection)
          {
            while (connection.WaitingConnections.Count > 0 && connection.WaitingConnections.Peek().Timeout < limit)
              expired.Add(connection.WaitingConnections.Dequeue().Channel);
            if (connection.WaitingConnections.Count == 0 && connection.LastTalk < goneLimit)
              gone.Add(connection);
          }
        }
        foreach (var connection in gone)
          fConnections.Remove(connection.ConnectionId);
      }
      foreach (var connection in gone)
        UnregisterConnection(connection);
      foreach (var channelInfo in expired)
      {
        try
        {
          SendResponse(channelInfo, new byte[] { SuperHttpPackageKind.AsyncWait }, null, null);
        }
        catch (Exception)
        {
        }
      }
    }

    private void UnregisterConnection(SuperHttpServerConnection connection)
    {
      var manager = Engine.MessageQueueManager;
      if (manager != null)
      {
        manager.UnregisterEventDispatcher(connection.ClientId);
        var handler = manager as ICustomMessageQueueHandler;
        if (handler != null)
          handler.UnregisterEventRecipient(connection.ClientId);
      }
      connection.Dispose();
    }

    private static byte[] ErrorPackage(int id, byte code)
    {
      var data = new byte[6];
      data[0] = SuperHttpPackageKind.Error;
      WriteInt32(data, 1, id);
      data[5] = code;
      return data;
    }

    private static int ReadInt32(byte[] buffer, int offset)
    {
      return buffer[offset] | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16) | (buffer[offset + 3] << 24);
    }

    private static void WriteInt32(byte[] buffer, int offset, int value)
    {
      buffer[offset] = (byte)value;
      buffer[offset + 1] = (byte)(value >> 8);
      buffer[offset + 2] = (byte)(value >> 16);
      buffer[offset + 3] = (byte)(value >> 24);
    }
  }
}
