/*
 * Channel that sends an event message of a sink type to chosen targets.
 */
using System;

namespace BranoMex.SDK.Server
{
  public interface IServerEventChannel : IChannel
  {
    void DispatchEvent(IMessage message, Type eventSink, IEventTargets eventTargets);
  }
}
