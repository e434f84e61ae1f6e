/*
 * Dispatches event messages to chosen targets and tracks which client IDs receive events.
 */
using System;

namespace BranoMex.SDK.Server
{
  public interface ICustomMessageQueueHandler
  {
    void DispatchEvent(IMessage message, Type eventSink, IEventTargets eventTargets);
    void RegisterEventRecipient(Guid clientId);
    void UnregisterEventRecipient(Guid clientId);
  }
}
