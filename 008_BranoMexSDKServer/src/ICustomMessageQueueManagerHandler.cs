using System;
using BranoMex.SDK;

namespace BranoMex.SDK.Server
{
    /// <summary>
    /// Interface for a custom message queue manager
    /// </summary>
    public interface ICustomMessageQueueManagerHandler
    {
        /// <summary>
        /// Lets a custom queue manager take over event dispatch and follow clients as they register
        /// and unregister.
        /// </summary>
        void DispatchEvent(IMessage message, Type eventSink, IEventTargets eventTargets);
        void ClientRegistered(Guid clientId, Type eventSink);
        void ClientUnregistered(Guid clientId, Type eventSink);
    }
}
