/*
 * Keeps message queues and event dispatchers keyed by client ID. The channel worker registers
 * itself as dispatcher on connect and looks queues up with FindMessageQueue, treating null as no
 * queue.
 */
using System;
using System.IO;

namespace BranoMex.SDK.Server {
  public interface IMessageQueueManager {
    void QueueMessage(IMessage message, Guid clientId);
    void QueueMessage(Stream message, Guid clientId);
    IMessageQueue FindMessageQueue(Guid clientId);
    IMessageQueue GetMessageQueue(Guid clientId);
    void DestroyMessageQueue(Guid clientId);

    void RegisterEventDispatcher(IEventDispatcher dispatcher);
    void UnregisterEventDispatcher(Guid clientId);
  }
}
