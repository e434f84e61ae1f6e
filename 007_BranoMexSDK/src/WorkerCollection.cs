/*
 * Tracks live workers under one lock and drops each one from the list when it raises Done. Close
 * closes every worker's data connection while holding the lock. It then joins each worker thread
 * from a snapshot after releasing the lock, so Done handlers that take the same lock do not block
 * on Close.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace BranoMex.SDK
{
  public sealed class WorkerCollection
  {

    public WorkerCollection()
    {
      this.fSyncRoot = new object();
      this.fWorkers = new List<IWorker>();
    }

    private void OnDone(object sender, EventArgs e)
    {
      lock (fSyncRoot)
      {
        fWorkers.Remove((IWorker)sender);
      }
    }

    private readonly object fSyncRoot;

    private readonly List<IWorker> fWorkers;

    public void Add(IWorker worker)
    {
      lock (fSyncRoot)
      {
        worker.Done += OnDone;
        fWorkers.Add(worker);
      }
    }

    public void Remove(IWorker worker)
    {
      lock (fSyncRoot)
      {
        worker.Done -= OnDone;
        fWorkers.Remove(worker);
      }
    }

    public void Close()
    {
      IWorker[] array;
      lock (fSyncRoot)
      {
        if (fWorkers != null)
          foreach (IWorker worker in fWorkers)
            worker.DataConnection.Close();
        array = new IWorker[fWorkers.Count];
        // The snapshot is needed because OnDone removes workers from the list while the threads
        // are being joined.
        fWorkers.CopyTo(array);
      }
      if (array != null)
        foreach (IWorker worker in array)
          worker.Thread.Join();
    }
  }
}
