/*
 * Per-client queue of message streams; callers bracket changes with Lock and Unlock, as the
 * channel worker does.
 */
using System;
using System.IO;

namespace BranoMex.SDK.Server {
  public interface IMessageQueue {
    Guid ClientId { get; }
    int Count { get; }

    Stream PopMessage();
    Stream PeekMessage();
    void QueueMessage(Stream message);
    void Lock();
    void Unlock();
  }
}
