/*
 * Gives out event sinks for a sender, optionally limited to chosen targets, and tracks which
 * clients subscribe to which sink types.
 */
using System;

namespace BranoMex.SDK.Server
{
  public interface IEventSinkManager
  {
    IROEventSink GetEventSink(Guid senderId, Type eventSink);
    IROEventSink GetEventSink(Guid senderId, Type eventSink, IEventTargets eventTargets);
    void SubscribeClient(Guid clientId, Type eventSink);
    void UnsubscribeClient(Guid clientId, Type eventSink);
    void UnsubscribeClient(Guid clientId);
  }
}
