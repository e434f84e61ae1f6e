/*
 * Keeps client message queues in process memory. The manager maps each client Guid to a
 * MemoryMessageQueue, creating one on demand, and each queue holds message streams in first-in,
 * first-out order. Both classes lock on a private object. A queue's Lock and Unlock take the same
 * monitor as its own methods, so a caller can hold it across several calls.
 */
using System.IO;

namespace BranoMex.SDK.Server
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;

  public class MemoryMessageQueue : MessageQueue
  {
    private readonly object fSyncRoot;
    private readonly Queue<Stream> fMessages;

    public MemoryMessageQueue(Guid clientId) : base(clientId)
    {
      fSyncRoot = new object();
      fMessages = new Queue<Stream>(64);
    }

    public override int Count { get { return fMessages.Count; } }

    public override Stream PeekMessage()
    {
      lock (fSyncRoot)
      {
        // Returns null on an empty queue instead of throwing.
        return ((fMessages.Count == 0) ? null : fMessages.Peek());
      }
    }
    public override Stream PopMessage()
    {
      lock (fSyncRoot)
      {
        // Queue.Dequeue throws InvalidOperationException when empty, so checking Count and popping
        // inside one Lock/Unlock pair keeps another thread from emptying the queue between the two
        // steps.
        return fMessages.Dequeue();
      }
    }

    public override void QueueMessage(Stream message)
    {
      lock (fSyncRoot)
      {
        fMessages.Enqueue(message);
      }
    }

    /// <summary>
    /// Monitor is reentrant, so the queue's own locked methods still work on the thread holding
    /// Lock; each Lock needs a matching Unlock on that same thread.
    /// </summary>
    public override void Lock()
    {
      System.Threading.Monitor.Enter(fSyncRoot);
    }

    public override void Unlock()
    {
      System.Threading.Monitor.Exit(fSyncRoot);
    }
  }

  [ToolboxBitmap(typeof(MessageQueueManager), "Glyphs.MemoryMessageQueueManager.bmp")]
  public class MemoryMessageQueueManager : MessageQueueManager
  {
    private readonly object fSyncRoot;
    private readonly IDictionary<Guid, IMessageQueue> fMessageQueues;

    public MemoryMessageQueueManager()
    {
      fSyncRoot = new object();
      fMessageQueues = new Dictionary<Guid, IMessageQueue>(128);
    }

    public override IMessageQueue FindMessageQueue(Guid clientId)
    {
      lock (fSyncRoot)
      {
        // Yields null for an unknown client and, unlike GetMessageQueue, never creates a queue.
        fMessageQueues.TryGetValue(clientId, out IMessageQueue queue);
        return queue;
      }
    }
    public override IMessageQueue GetMessageQueue(Guid clientId)
    {
      lock (fSyncRoot)
      {
        // Check and insert happen under one lock, so concurrent calls for the same client get the
        // same queue.
        if (!fMessageQueues.TryGetValue(clientId, out IMessageQueue result))
        {
          result = new MemoryMessageQueue(clientId);
          fMessageQueues.Add(clientId, result);
        }
        return result;
      }
    }

    public override void DestroyMessageQueue(Guid clientId)
    {
      lock (fSyncRoot)
      {
        // Removing an unknown client id does nothing.
        fMessageQueues.Remove(clientId);
      }
    }
  }
}
