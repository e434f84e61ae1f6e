/*
 * Base class for event sink proxies, holding the message envelope, the event channel and the
 * optional targets given at construction. Each value is exposed through a triple-underscore member
 * and again through a double-underscore member that forwards to it. The triple-underscore
 * interface-name and sink-type methods call the double-underscore ones, which return null here, so
 * a subclass can override either level.
 */
using System;

namespace BranoMex.SDK.Server
{
    public abstract class EventSinkProxy
    {
        private readonly IMessage fMessage;
        private readonly IServerEventChannel fServerEventChannel;
        private readonly IEventTargets? fEventTargets;

        /// <summary>
        /// EventSinkManager.GetEventSink passes a cloned message, itself as the channel, and the
        /// targets in this order, so subclasses need a constructor with the same signature.
        /// </summary>
        protected EventSinkProxy(IMessage message, IServerEventChannel serverEventChannel, IEventTargets? eventTargets)
        {
            fMessage = message;
            fServerEventChannel = serverEventChannel;
            fEventTargets = eventTargets;
        }

        [CLSCompliant(false)]
        protected IMessage ___Message
        {
            get { return fMessage; }
        }

        [CLSCompliant(false)]
        protected IServerEventChannel ___ServerEventChannel
        {
            get { return fServerEventChannel; }
        }

        [CLSCompliant(false)]
        public IEventTargets? ___EventTargets
        {
            get { return fEventTargets; }
        }

        [CLSCompliant(false)]
        protected virtual string? ___GetInterfaceName()
        {
            return __GetInterfaceName();
        }

        [CLSCompliant(false)]
        protected virtual Type? ___GetEventSinkType()
        {
            return __GetEventSinkType();
        }

        [CLSCompliant(false)]
        protected IMessage __Message
        {
            get { return ___Message; }
        }

        [CLSCompliant(false)]
        protected IServerEventChannel __ServerEventChannel
        {
            get { return ___ServerEventChannel; }
        }

        [CLSCompliant(false)]
        public IEventTargets? __EventTargets
        {
            get { return ___EventTargets; }
        }

        [CLSCompliant(false)]
        protected virtual string? __GetInterfaceName()
        {
            return null;
        }

        [CLSCompliant(false)]
        protected virtual Type? __GetEventSinkType()
        {
            return null;
        }
    }
}
