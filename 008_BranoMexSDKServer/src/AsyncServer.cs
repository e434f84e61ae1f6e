using System;
using System.Collections.Generic;
using BranoMex.InternetPack;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The socket library's server with one asynchronous worker (IAsyncWorker) a connection: the
  /// worker gets the connection and runs it from Setup, and reports its end through ClientClosed.
  /// It sits here rather than in the library because its workers are the SDK's.
  /// </summary>
  public class AsyncServer : BranoMex.InternetPack.Server
  {
    private readonly List<IAsyncWorker> fWorkers = new List<IAsyncWorker>();

    public virtual Type GetWorkerClass()
    {
      return null;
    }

    protected virtual object CreateWorker(BranoMex.InternetPack.Server owner)
    {
      return Activator.CreateInstance(GetWorkerClass(), owner);
    }

    protected override void HandleConnection(Connection connection)
    {
      var worker = (IAsyncWorker)CreateWorker(this);
      worker.DataConnection = connection;
      lock (fWorkers)
        fWorkers.Add(worker);
      worker.Setup();
    }

    public void ClientClosed(IAsyncWorker worker)
    {
      lock (fWorkers)
        fWorkers.Remove(worker);
    }

    /// <summary>Stops listening and ends the connections still open.</summary>
    public override void Close()
    {
      base.Close();
      IAsyncWorker[] workers;
      lock (fWorkers)
        workers = fWorkers.ToArray();
      foreach (var worker in workers)
      {
        var connection = worker.DataConnection;
        if (connection != null)
          connection.Disconnect();
      }
    }
  }
}
