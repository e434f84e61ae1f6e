/*
 * Base for per-client message queues: it fixes the client Guid at construction and leaves
 * counting, peeking, popping, queuing and explicit locking to subclasses.
 */
namespace BranoMex.SDK.Server
{
  using System;
  using System.IO;

  public abstract class MessageQueue : IMessageQueue
  {
    private readonly Guid fClientId;

    protected MessageQueue(Guid clientId)
    {
      fClientId = clientId;
    }

    public Guid ClientId { get { return fClientId; } }

    public abstract int Count { get; }

    public abstract Stream PopMessage();

    public abstract Stream PeekMessage();

    public abstract void QueueMessage(Stream message);

    public abstract void Lock();

    public abstract void Unlock();
  }
}
