using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Base of the message queue managers: keeps one queue of event messages per client and, when
  /// a message is queued, hands the queue to the event dispatcher registered for that client
  /// (a push channel's connection). Made managers become the server's
  /// (Engine.MessageQueueManager).
  /// </summary>
  [ToolboxBitmap(typeof(MessageQueueManager), "Glyphs.MessageQueueManager.bmp")]
  public abstract class MessageQueueManager : Component, IMessageQueueManager
  {
    private readonly Dictionary<Guid, IEventDispatcher> fEventDispatchers = new Dictionary<Guid, IEventDispatcher>();

    protected MessageQueueManager()
    {
      Engine.MessageQueueManager = this;
    }

    public static MessageQueueManager GlobalMessageQueueManager
    {
      get { return Engine.MessageQueueManager as MessageQueueManager; }
    }

    public abstract IMessageQueue FindMessageQueue(Guid clientId);
    public abstract IMessageQueue GetMessageQueue(Guid clientId);
    public abstract void DestroyMessageQueue(Guid clientId);

    public void QueueMessage(IMessage message, Guid clientId)
    {
      var stream = new MemoryStream();
      message.WriteToStream(stream);
      stream.Position = 0;
      QueueMessage(stream, clientId);
    }

    public void QueueMessage(Stream message, Guid clientId)
    {
      var queue = GetMessageQueue(clientId);
      queue.QueueMessage(message);

      IEventDispatcher dispatcher;
      lock (fEventDispatchers)
        fEventDispatchers.TryGetValue(clientId, out dispatcher);
      if (dispatcher != null)
        dispatcher.DispatchEvents(queue);
    }

    public void RegisterEventDispatcher(IEventDispatcher dispatcher)
    {
      lock (fEventDispatchers)
        fEventDispatchers[dispatcher.ClientId] = dispatcher;
    }

    public void UnregisterEventDispatcher(Guid clientId)
    {
      lock (fEventDispatchers)
        fEventDispatchers.Remove(clientId);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && Engine.MessageQueueManager == this)
        Engine.MessageQueueManager = null;
      base.Dispose(disposing);
    }
  }
}
