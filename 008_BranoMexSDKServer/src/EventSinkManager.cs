/*
 * Keeps process-wide tables that map event sink types to proxy classes and to subscribed client
 * IDs, and routes events through the engine's message queue manager. Subscribing and unsubscribing
 * update the static subscriber table under its lock and then tell a cached message queue handler
 * about the client. GetEventSink builds a proxy from a clone of the Message envelope, this manager
 * as the event channel, and optional targets. Dispatching needs a registered message queue
 * manager: it hands the event to that manager's handler if it has one, or else to this class,
 * which resolves the targets and queues the message once for each.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Server.EventSinks;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Types;

namespace BranoMex.SDK.Server
{
    /// <summary>
    /// EventSinkManager implements <see cref="IServerEventChannel"/> and <see cref="IEventSinkManager"/> interfaces.
    /// </summary>
    [ToolboxBitmap(typeof(EventSinkManager), "Glyphs.EventSinkManager.bmp")]
    public class EventSinkManager : Component, IEventSinkManager, IServerEventChannel, ICustomMessageQueueHandler
    {
        /// <summary>
        /// Static map from event sink type to proxy type, shared by all instances and guarded by
        /// locking on the dictionary itself; it is filled by RegisterEventSinkProxyClass and by
        /// assembly scans in FindEventSinkProxy.
        /// </summary>
        private static readonly IDictionary<Type, Type> EventSinkProxies = new Dictionary<Type, Type>(16);
        /// <summary>
        /// Static map from event sink type to the IDs of clients subscribed to it; each list holds
        /// an ID at most once, and all access locks this dictionary.
        /// </summary>
        private static readonly IDictionary<Type, List<Guid>> EventSubscribers = new Dictionary<Type, List<Guid>>(128);
        /// <summary>
        /// Message queue handler shared across instances; null means not yet resolved, so the next
        /// subscribe, unsubscribe or dispatch looks it up from Engine.MessageQueueManager again.
        /// </summary>
        private static ICustomMessageQueueHandler MessageQueueHandler = null;

        public EventSinkManager()
        {
            // At design time the component does not register itself with the engine.
            if (!DesignMode)
            {
                // Registers this instance as the engine's event sink manager, replacing any
                // earlier one. It also clears the cached handler so the handler is resolved again
                // against the current message queue manager.
                Engine.EventSinkManager = this;
                MessageQueueHandler = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !DesignMode)
            {
                // The engine reference is cleared only if it still points to this instance, so
                // disposing an older manager does not unregister a newer one.
                if (ReferenceEquals(Engine.EventSinkManager, this))
                {
                    Engine.EventSinkManager = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Lookup checks the cache under the lock. On a miss it scans the
        /// user assemblies, caching every proxy it meets along the way. It stops at the first
        /// match, so later proxies stay uncached until a later miss. Returns null if nothing
        /// matches.
        /// </summary>
        private static Type? FindEventSinkProxy(Type eventSink)
        {
            Type? eventSinkProxy;
            lock(EventSinkProxies)
            {
                if (EventSinkProxies.TryGetValue(eventSink, out eventSinkProxy))
                {
                    return eventSinkProxy;
                }
                var assemblies = ReflectionHelpers.GetUserAssemblies(false);
                if (assemblies != null)
                {
                    foreach (var assembly in assemblies)
                    {
                        // Dynamic assemblies are passed over before GetTypes is called.
                        if (ReflectionHelpers.IsDynamicAssembly(assembly))
                        {
                            continue;
                        }
                        try
                        {
                            Type[]? types;
                            int index = 0;
                            types = assembly.GetTypes();
                            if (types != null)
                            {
                                for ( ; index < types.Length; index++)
                                {
                                    Type type = types[index];
                                    // With inherit set to true, the lookup also finds an
                                    // EventSinkProxyAttribute declared on a base class of the
                                    // type.
                                    EventSinkProxyAttribute? eventSinkProxyAttribute = (EventSinkProxyAttribute?)Attribute.GetCustomAttribute(type, typeof(EventSinkProxyAttribute), true);
                                    if (eventSinkProxyAttribute == null)
                                    {
                                        continue;
                                    }
                                    // Each proxy met is cached before the comparison, so the whole
                                    // scanned prefix is remembered; a later mapping for the same
                                    // sink overwrites an earlier one, including an explicit
                                    // registration.
                                    EventSinkProxies[eventSinkProxyAttribute.EventSink] = type;
                                    if (eventSinkProxyAttribute.EventSink == eventSink)
                                    {
                                        return type;
                                    }
                                }
                            }
                        }
                        catch (ReflectionTypeLoadException)
                        {
                            // Skip assembly if one of its types cannot be loaded.
                            continue;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Wraps FindEventSinkProxy and turns a missing proxy into a ServerSetupException naming
        /// the sink type.
        /// </summary>
        private static Type GetEventSinkProxy(Type eventSink)
        {
            Type eventSinkProxy = FindEventSinkProxy(eventSink);
            if (eventSinkProxy == null)
            {
                throw new ServerSetupException("Event sink proxy not found: " + eventSink.Name);
            }
            return eventSinkProxy;
        }

        /// <summary>
        ///   Associate eventSink to the specified eventSinkProxy type.
        ///   </summary>
        /// <param name="eventSink">The event sink type.</param>
        /// <param name="eventSinkProxy">The event sink proxy type.</param>
        public static void RegisterEventSinkProxyClass(Type eventSink, Type eventSinkProxy)
        {
            // Overwrites any mapping already present, including one cached by a scan, so later
            // lookups get this proxy type straight from the cache.
            lock(EventSinkProxies)
            {
                EventSinkProxies[eventSink] = eventSinkProxy;
            }
        }

        /// <summary>
        /// Instance wrapper over the static AddSubscriber, so the subscription lands in the table
        /// shared by every manager instance.
        /// </summary>
        public void SubscribeClient(Guid clientId, Type eventSink)
        {
            AddSubscriber(clientId, eventSink);
        }

        /// <summary>
        /// Creates the sink's subscriber list on first use and adds the client only if absent, so
        /// subscribing twice leaves one entry; the queue handler is still told about the client on
        /// every call, repeats included.
        /// </summary>
        public static void AddSubscriber(Guid clientId, Type eventSink)
        {
            lock(EventSubscribers)
            {
                List<Guid>? subscribers;
                if (!EventSubscribers.TryGetValue(eventSink, out subscribers))
                {
                    subscribers = new List<Guid>(64);
                    EventSubscribers.Add(eventSink, subscribers);
                }
                if (!subscribers.Contains(clientId))
                    subscribers.Add(clientId);
            }
            // Support message queues
            if (Engine.MessageQueueManager != null)
            {
                // The handler is resolved lazily from the message queue manager; if the manager
                // does not implement ICustomMessageQueueHandler, the cache stays null and the
                // lookup repeats on the next call.
                if (MessageQueueHandler == null) MessageQueueHandler = Engine.MessageQueueManager as ICustomMessageQueueHandler;
                if (MessageQueueHandler != null) MessageQueueHandler.RegisterEventRecipient(clientId);
            }
        }

        public void UnsubscribeClient(Guid clientId, Type eventSink)
        {
            RemoveSubscriber(clientId, eventSink);
        }

        /// <summary>
        /// With no sink type given, the client is removed from every sink's list.
        /// </summary>
        public void UnsubscribeClient(Guid clientId)
        {
            RemoveSubscriberFromAll(clientId);
        }

        /// <summary>
        /// A null sink type falls through to RemoveSubscriberFromAll; an unknown sink or a client
        /// not in the list leaves the table unchanged, but the queue handler is still asked to
        /// unregister the client.
        /// </summary>
        public static void RemoveSubscriber(Guid clientId, Type eventSink)
        {
            if (eventSink == null)
            {
                RemoveSubscriberFromAll(clientId);
                return;
            }
            lock(EventSubscribers)
            {
                List<Guid>? subscribers;
                if (EventSubscribers.TryGetValue(eventSink, out subscribers))
                    subscribers.Remove(clientId);
            }
            // Support message queues
            if (Engine.MessageQueueManager != null)
            {
                if (MessageQueueHandler == null) MessageQueueHandler = Engine.MessageQueueManager as ICustomMessageQueueHandler;
                if (MessageQueueHandler != null) MessageQueueHandler.UnregisterEventRecipient(clientId);
            }
        }

        public static void RemoveSubscriberFromAll(Guid clientId)
        {
            lock(EventSubscribers)
            {
                // The client is removed from each list, but the lists stay in the dictionary even
                // when they become empty.
                ICollection<List<Guid>>? subscribers = EventSubscribers.Values;
                if (subscribers != null)
                {
                    foreach (List<Guid> list in subscribers)
                    {
                        list.Remove(clientId);
                    }
                }
            }
            // Support message queues
            if (Engine.MessageQueueManager != null)
            {
                if (MessageQueueHandler == null) MessageQueueHandler = Engine.MessageQueueManager as ICustomMessageQueueHandler;
                if (MessageQueueHandler != null) MessageQueueHandler.UnregisterEventRecipient(clientId);
            }
        }

        public IROEventSink GetEventSink(Guid senderId, Type eventSink)
        {
            return GetEventSink(senderId, eventSink, null);
        }

        /// <summary>
        /// Fails with ServerSetupException when Message is unset or no proxy is found. The proxy
        /// receives ev.Clone() instead of the shared envelope, with this manager as channel and the
        /// targets third, so the proxy type needs a constructor taking those three arguments in
        /// that order.
        /// </summary>
        public IROEventSink GetEventSink(Guid senderId, Type eventSink, IEventTargets? eventTargets)
        {
            if (ev == null) throw new ServerSetupException("EventSinkManager.Message property is not assigned.");
            Type eventSinkProxy = GetEventSinkProxy(eventSink);
            object[] parameters = new object[3];
            parameters[0] = ev.Clone();
            parameters[1] = this;
            parameters[2] = eventTargets;
            return (IROEventSink)(Activator.CreateInstance(eventSinkProxy, parameters)!);
        }

        /// <summary>
        /// Returns null when the sink has never had a subscriber or when the targets are of an
        /// unrecognized kind. No targets gives a copy of all subscribers, a recipient list is used
        /// as given without checking subscriptions, and selective targets filter the subscribers:
        /// with subscribers A, B, C and B excluded, the result is A and C.
        /// </summary>
        private static List<Guid>? GetEventTargets(Type eventSink, IEventTargets? eventTargets)
        {
            lock(EventSubscribers)
            {
                if (!EventSubscribers.ContainsKey(eventSink))
                    return null;
                List<Guid> subscribers = EventSubscribers[eventSink];
                if (eventTargets == null)
                {
                    // A copy is returned so the caller can iterate after the lock is released,
                    // while subscriptions keep changing.
                    return new List<Guid>(subscribers);
                }
                IRecipientListEventTargets? recipientListEventTargets = eventTargets as IRecipientListEventTargets;
                if (recipientListEventTargets != null)
                {
                    return new List<Guid>(recipientListEventTargets.Recipients);
                }
                ISelectiveEventTargets? selectiveEventTargets = eventTargets as ISelectiveEventTargets;
                if (selectiveEventTargets != null)
                {
                    var targets = new List<Guid>();
                    if (subscribers != null)
                    {
                        foreach (Guid clientId in subscribers)
                        {
                            if (selectiveEventTargets.IsValidRecipient(clientId))
                            {
                                targets.Add(clientId);
                            }
                        }
                    }
                    return targets;
                }
            }
            return null;
        }

        /// <summary>
        /// A registered message queue manager is required; the handler is resolved once, falling
        /// back to this instance, whose own DispatchEvent resolves the targets and queues the
        /// message.
        /// </summary>
        void IServerEventChannel.DispatchEvent(IMessage message, Type eventSink, IEventTargets eventTargets)
        {
            // Support message queues
            if (Engine.MessageQueueManager == null)
              throw new ServerException("Message Queue Manager must be registered.");
            if (MessageQueueHandler == null) MessageQueueHandler = 
                (Engine.MessageQueueManager as ICustomMessageQueueHandler) ?? 
                this;
            MessageQueueHandler.DispatchEvent(message, eventSink, eventTargets);
        }

        /// <summary>
        /// Message envelope that carries events
        /// </summary>
        [Category("Events")]
        [DefaultValue(null)]
        public IMessage? Message
        {
            get { return ev; }
            set { ev = value; }
        }
        /// <summary>
        /// Backing field for Message; GetEventSink refuses to build a proxy while it is null.
        /// </summary>
        private IMessage? ev;

        /// <summary>
        /// The same message object is queued once for each resolved target; if the sink has no
        /// subscriber list, nothing is queued.
        /// </summary>
        void ICustomMessageQueueHandler.DispatchEvent(IMessage message, Type eventSink, IEventTargets eventTargets)
        {
            List<Guid> targets = GetEventTargets(eventSink, eventTargets)!;
            if (targets == null)
                return;

            if (targets != null)
            foreach (Guid target in targets)
            {
                Engine.MessageQueueManager!.QueueMessage(message, target);
            }
        }

        /// <summary>
        /// This class keeps no state per recipient, so registration and unregistration do nothing
        /// when it acts as its own handler.
        /// </summary>
        void ICustomMessageQueueHandler.RegisterEventRecipient(Guid clientId)
        {
            // nothing
        }

        void ICustomMessageQueueHandler.UnregisterEventRecipient(Guid clientId)
        {
            // nothing
        }
    }
}
