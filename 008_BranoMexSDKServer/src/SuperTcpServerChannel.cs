using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.InternetPack;
using System.Security;

namespace BranoMex.SDK.Server {
/// <summary>
/// Packet kind bytes for the Super channel protocol.
/// </summary>
static class SuperHttpPackageKind {
    public const byte Hello = 0x00;
    public const byte Goodbye = 0x01;
    public const byte Package = 0x02;
    public const byte Error = 0x03;
    /// <summary>
    /// The Error_ values reuse 0x00 to 0x02, so they overlap Hello, Goodbye and Package. They are a
    /// separate set of codes and must not be checked with IsValidKind.
    /// </summary>
    public const byte Error_InvalidClientId = 0x00;
    public const byte Error_QueueFull = 0x01;
    public const byte Error_UnknownOption = 0x02;
    public const byte Options = 0x04;
    public const byte AsyncWait = 0x05;

    /// <summary>
    /// Accepts only 0x00 through AsyncWait. A new kind must take the next value after AsyncWait, or
    /// this upper bound must change with it.
    /// </summary>
    public static bool IsValidKind(byte kind) {
        if (kind >= Hello && kind <= AsyncWait)
            return true;
        return false;
    }
}

/// <summary>
/// Async TCP server owned by one channel. Each accepted connection is handled by the worker type
/// returned below.
/// </summary>
public class SuperTcpServer : AsyncServer {
    readonly SuperTcpServerChannel fOwner;

    public SuperTcpServer(SuperTcpServerChannel owner) {
      fOwner = owner;
    }

    public SuperTcpServerChannel Owner {
      get {
        return fOwner;
      }
    }

    /// <summary>
    /// The base server creates workers from this type, so the type must stay compatible with what
    /// AsyncServer expects.
    /// </summary>
    public override Type GetWorkerClass() {
      return typeof(SuperTcpServerChannelWorker);
    }
}

/// <summary>
/// The super TCP server channel: one persistent connection a client, run by a
/// SuperTcpServerChannelWorker, that carries the client's requests and the events pushed to it.
/// </summary>
public abstract class SuperTcpServerChannel : ServerChannel, ISecureConnectionChannel {
    private readonly System.Collections.Generic.List<SuperTcpServerChannelWorker> fWorkers = new System.Collections.Generic.List<SuperTcpServerChannelWorker>();
    private readonly BranoMex.InternetPack.SslConnectionFactory fSslOptions = new BranoMex.InternetPack.SslConnectionFactory();
    private AsyncTcpServer fServer;
    private ThreadPool fThreadPool;

    protected SuperTcpServerChannel() {
      MaxPackageSize = 10 * 1024 * 1024;
    }

    [System.ComponentModel.DefaultValue(8095)]
    public int Port { get; set; } = 8095;

    /// <summary>The largest request a client may send; a larger one is refused.</summary>
    [System.ComponentModel.DefaultValue(10 * 1024 * 1024)]
    public int MaxPackageSize { get; set; }

    [System.ComponentModel.DefaultValue(false)]
    public bool SkipAck { get; set; }

    /// <summary>Events are sent on the thread that queues them rather than on the ThreadPool.</summary>
    [System.ComponentModel.DefaultValue(false)]
    public bool BlockingEvents { get; set; }

    /// <summary>TLS of the channel (supertcps): the listening server takes this same object.</summary>
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
    public BranoMex.InternetPack.SslConnectionFactory SslOptions {
      get { return fSslOptions; }
    }

    [System.ComponentModel.Browsable(false)]
    public ThreadPool ThreadPool {
      get {
        lock (fWorkers) {
          if (fThreadPool == null)
            fThreadPool = new ThreadPool();
          return fThreadPool;
        }
      }
      set { fThreadPool = value; }
    }

    protected override void DoOpen() {
      var server = new AsyncTcpServer(this);
      server.Port = Port;
      server.SslOptions = fSslOptions;
      server.Open();
      fServer = server;
    }

    protected override void DoClose() {
      var server = fServer;
      fServer = null;
      if (server != null)
        server.Close();
      lock (fWorkers)
      {
        if (fThreadPool != null)
          fThreadPool.Dispose();
        fThreadPool = null;
      }
    }

    public void RegisterWorker(SuperTcpServerChannelWorker worker) {
      lock (fWorkers)
        fWorkers.Add(worker);
    }

    public void UnregisterWorker(SuperTcpServerChannelWorker worker) {
      lock (fWorkers)
        fWorkers.Remove(worker);
    }

    /// <summary>True when exactly one open connection belongs to this client.</summary>
    public bool IsSingleRegisteredWorker(Guid clientId) {
      int count = 0;
      lock (fWorkers)
        foreach (var worker in fWorkers)
          if (worker.ClientId == clientId)
            count++;
      return count == 1;
    }

    /// <summary>Answers a request package under its own id, in the session of the connection.</summary>
    public void IncomingData(SuperTcpServerChannelWorker worker, SuperTcpPackage package) {
      var reply = DispatchStream(new System.IO.MemoryStream(package.Data), worker, worker.ClientId);
      if (reply != null)
        worker.SendPackage(package.Id, reply);
    }
}
}
