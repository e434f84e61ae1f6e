/*
 * Serves one SuperTcp client connection on the server side and delivers that client's queued
 * events. Setup registers the worker with the owning server channel, SetupClientConnection
 * registers it as the client's event dispatcher and announces the connection, and Done reverses
 * both, announcing a disconnect only for the client's last worker. Event packages that were sent
 * but not yet acknowledged are held by ID; the timer and Done move them back into the client's
 * message queue. DispatchEvents allows only one dispatch per worker at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BranoMex.SDK.Server
{
  public class SuperTcpServerChannelWorker : SuperTcpChannelWorker, IIpServerChannelInfo, IEventDispatcher
  {
    #region Construction

    /// <summary>
    /// The owner must be a SuperTcpServer or an AsyncTcpServer, or the cast throws
    /// InvalidCastException. Its Owner becomes the channel that all settings and registration go
    /// through.
    /// </summary>
    public SuperTcpServerChannelWorker(object owner)
      : base(owner)
    {
      // Holds unacknowledged event packages keyed by package ID and is guarded by locking the
      // dictionary itself.
      _waitingAckPackages = new Dictionary<int, SuperTcpEventPackage>(16);
      _isInEventQueue = false;
      _queueSyncRoot = new object();
      _ownerChannel = owner is SuperTcpServer ? ((SuperTcpServer)owner).Owner : ((AsyncTcpServer)owner).Owner;
    }

    #endregion

    #region Protected methods

    public override int MaxPackageLen
    {
      get
      {
        // The package size limit comes from the owning channel, so all of its workers share it.
        return _ownerChannel.MaxPackageSize;
      }
    }

    protected override void IncomingData(SuperTcpPackage package)
    {
      // The worker passes itself along as the channel info for the package.
      _ownerChannel.IncomingData(this, package);
    }

    public ServerChannel ServerChannel
    {
      get
      {
        return _ownerChannel;
      }
    }

    protected override void WaitingForAck(int id, SuperTcpEventPackage value)
    {
      if (value == null)
      {
        return;
      }

      lock (_waitingAckPackages)
      {
        // Dictionary.Add throws ArgumentException if the same ID is already waiting.
        _waitingAckPackages.Add(id, value);
      }
    }

    protected override void ReceivedAck(int id)
    {
      lock (_waitingAckPackages)
      {
        // Removing an unknown ID does nothing, so a late or repeated acknowledgement is harmless.
        _waitingAckPackages.Remove(id);
      }
    }

    protected override void TimerCallback(object state)
    {
      base.TimerCallback(state);

      try
      {
        // Expired entries are gathered first and removed afterwards, because removing during the
        // foreach would invalidate the enumerator.
        LinkedList<KeyValuePair<int, SuperTcpEventPackage>> removedPackages = null;

        lock (_waitingAckPackages)
        {
          // Remove all packages with Timeout attribute and see,
          // if they now are expired. If they are, remove them from ack queue.

          DateTime now = DateTime.UtcNow.AddMilliseconds(-AckWaitTimeout);

          if (_waitingAckPackages != null)
          {
            foreach (KeyValuePair<int, SuperTcpEventPackage> de in _waitingAckPackages)
            {
              // Time is compared with UtcNow and so must be in UTC; with AckWaitTimeout at 10000
              // ms, a package stamped at T expires on the first tick after T plus 10 seconds.
              if (de.Value.Time < now)
              {
                if (removedPackages == null)
                {
                  removedPackages = new LinkedList<KeyValuePair<int, SuperTcpEventPackage>>();
                }

                removedPackages.AddLast(de);
              }
            }
          }

          if (removedPackages != null)
          {
            IMessageQueue queue = null;
            IMessageQueueManager manager = Engine.MessageQueueManager;
            // A missing manager is treated the same as a client with no queue.
            if (manager != null) queue = manager.FindMessageQueue(ClientId);

            if (queue == null)
            {
              // No queue to send the events to, so just remove them.
              foreach (KeyValuePair<int, SuperTcpEventPackage> de in removedPackages)
              {
                // With no queue for the client, expired packages are dropped.
                _waitingAckPackages.Remove(de.Key);
              }
            }
            else
            {
              foreach (KeyValuePair<int, SuperTcpEventPackage> de in removedPackages)
              {
                _waitingAckPackages.Remove(de.Key);

                try
                {
                  // A failing QueueMessage is swallowed, the next expired package still gets
                  // queued, and Unlock always runs.
                  queue.Lock();
                  queue.QueueMessage(new MemoryStream(de.Value.Data));
                }
                catch (Exception)
                {
                }
                finally
                {
                  queue.Unlock();
                }
              }
            }
          }
        }
      }
      catch (InvalidOperationException)
      {
        // Happens when _waitingAckPackages is changed during an enumeration.
        // Nothing special happens in the lock, so just swallow and it's OK.
      }
    }

    public override void Done()
    {
      IMessageQueueManager manager = Engine.MessageQueueManager;
      bool channelDisconnect = false;

      // IsSingleRegisteredWorker is checked before UnregisterWorker, so it is true when this
      // worker is the last one for the client ID.
      lock (_ownerChannel)
      {
        if (_ownerChannel.IsSingleRegisteredWorker(ClientId))
        {
          if (manager != null) manager.UnregisterEventDispatcher(ClientId);

          var ch = manager as ICustomMessageQueueHandler;
          if (ch != null) ch.UnregisterEventRecipient(ClientId);

          channelDisconnect = true;
        }

        _ownerChannel.UnregisterWorker(this);
        ((AsyncServer)Owner).ClientClosed(this);
        base.Done();
      }

      // The disconnect event is raised after the owner lock is released, so its handlers run
      // without holding it.
      if (channelDisconnect) _ownerChannel.TriggerOnDisconnected(this, ClientId);

      // With no manager or queue, unacknowledged packages are kept in the dictionary instead of
      // being requeued.
      if (manager == null) return;
      var targetQueue = manager.FindMessageQueue(ClientId);
      if (targetQueue == null) return;

      // The queue stays locked while every unacknowledged package is copied in, and the dictionary
      // is then emptied; an error queueing one package does not stop the rest.
      targetQueue.Lock();
      try
      {
        lock (_waitingAckPackages)
        {
          if (_waitingAckPackages != null)
            foreach (KeyValuePair<int, SuperTcpEventPackage> de in _waitingAckPackages)
            {
              try
              {
                targetQueue.QueueMessage(new MemoryStream(de.Value.Data));
              }
              catch (Exception)
              {
              }
            }

          _waitingAckPackages.Clear();
        }
      }
      finally
      {
        targetQueue.Unlock();
      }
    }

    public override void Setup()
    {
      // These values are copied from the owner channel before base.Setup so the base setup runs
      // with server-side settings.
      SkipAck = _ownerChannel.SkipAck;
      IsServer = true;
      // Registering here lets the owner count this worker in the IsSingleRegisteredWorker checks
      // made by SetupClientConnection and Done.
      _ownerChannel.RegisterWorker(this);
      base.Setup();
    }

    protected override void SetupClientConnection()
    {
      IMessageQueueManager manager = Engine.MessageQueueManager;
      // Every worker registers as event dispatcher, even when its client already has one.
      if (manager != null) manager.RegisterEventDispatcher(this);

      lock (_ownerChannel)
      {
        // Only the sole worker for a client ID registers it as event recipient and raises the
        // connect event; other workers for the same client return here.
        if (!_ownerChannel.IsSingleRegisteredWorker(ClientId)) return;

        if (Engine.MessageQueueManager != null)
        {
          var ch = Engine.MessageQueueManager as ICustomMessageQueueHandler;
          if (ch != null) ch.RegisterEventRecipient(ClientId);
        }
      }

      _ownerChannel.TriggerOnConnected(this, ClientId);
    }
    #endregion

    #region IIpServerChannelInfo implementation

    public BranoMex.InternetPack.Connection Connection
    {
      get
      {
        return DataConnection;
      }
    }

    public IPEndPoint LocalEndPoint
    {
      get
      {
        // The endpoints are read from the data socket each time they are accessed.
        return (IPEndPoint)Connection.DataSocket.LocalEndPoint;
      }
    }

    public IPEndPoint RemoteEndPoint
    {
      get
      {
        return (IPEndPoint)Connection.DataSocket.RemoteEndPoint;
      }
    }

    #endregion

    #region IEventDispatcher implementation
    public void DispatchEvents(IMessageQueue queue)
    {
      // Returns at once while a dispatch for this worker is already pending or running.
      if (!SetQueueProcessingFlag()) return;

      // The dispatcher sends through SendPackage and is given ClearQueueProcessingFlag to call,
      // which lets a later DispatchEvents call run again.
      SuperTcpEventDispatcher d = new SuperTcpEventDispatcher(queue, new SuperTcpEventSendDelegate(SendPackage), ClearQueueProcessingFlag);

      // With blocking events the dispatch runs on the calling thread; otherwise it is queued to
      // the owner's thread pool and this call returns immediately.
      if (_ownerChannel.BlockingEvents)
      {
        d.DispatchEvents();
      }
      else
      {
        _ownerChannel.ThreadPool.QueueItem(d.DispatchEvents);
      }
    }

    private bool SetQueueProcessingFlag()
    {
      // Test-and-set under the lock: only the caller that changes the flag from false to true gets
      // true.
      lock (_queueSyncRoot)
      {
        if (_isInEventQueue) return false;
        _isInEventQueue = true;
        return true;
      }
    }

    private void ClearQueueProcessingFlag()
    {
      lock (_queueSyncRoot)
      {
        _isInEventQueue = false;
      }
    }
    #endregion

    #region Property implementations
    Guid IEventDispatcher.ClientId
    {
      get
      {
        // The explicit implementation returns the client ID of the base worker.
        return base.ClientId;
      }
    }
    #endregion
    #region Member variables

    private readonly Dictionary<int, SuperTcpEventPackage> _waitingAckPackages;
    /// <summary>
    /// True while a dispatch for this worker is pending or running.
    /// </summary>
    private volatile bool _isInEventQueue;
    private readonly object _queueSyncRoot;
    /// <summary>
    /// The owning server channel, also used as the lock for worker registration checks.
    /// </summary>
    private readonly SuperTcpServerChannel _ownerChannel;

    #endregion
  }
}
