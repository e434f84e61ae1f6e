/*
 * Delivers events from a message queue to the client it identifies.
 */
using System;

namespace BranoMex.SDK.Server {
  public interface IEventDispatcher {
    Guid ClientId { get; }

    void DispatchEvents(IMessageQueue queue);
  }
}
