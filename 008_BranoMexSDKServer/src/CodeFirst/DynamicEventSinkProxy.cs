/*
 * Turns calls on an event sink interface into outgoing event messages. Configuration registers
 * each sink interface's RODL definition in a static table shared by all proxies. TryInvoke finds
 * the definition and the method by name, writes the call's arguments into the message, finalizes
 * it and hands it to the server event channel for the stored targets. An unknown interface or
 * method makes TryInvoke return false.
 */
using System;
using System.Collections.Generic;

namespace BranoMex.SDK.Server.CodeFirst
{
    public class DynamicEventSinkProxy : InterfaceProxy
    {
        private readonly IMessage fMessage;
        private readonly IServerEventChannel fServerEventChannel;
        private readonly IEventTargets fEventTargets;

        public DynamicEventSinkProxy(IMessage message, IServerEventChannel serverEventChannel,
                                     IEventTargets eventTargets)
        {
            fMessage = message;
            fServerEventChannel = serverEventChannel;
            fEventTargets = eventTargets;
            fEventSinkType = null;
            fEventSinkDefinition = null;
        }

        private Type fEventSinkType;
        private RodlTypeDefinition fEventSinkDefinition;
        protected static IDictionary<Type, RodlTypeDefinition> fKnownEventSinkTypes = new Dictionary<Type, RodlTypeDefinition>();

        protected override bool TryInvoke(Type interfaceType, string name, object[] args)
        {
            // The definition of the last interface seen is cached, so the table is read again only
            // when a call arrives for a different interface type; a missing entry leaves the
            // definition null.
            if (fEventSinkType == null || fEventSinkType != interfaceType)
            {
                fEventSinkType = interfaceType;
                fKnownEventSinkTypes.TryGetValue(fEventSinkType, out fEventSinkDefinition);
            }
            if (fEventSinkDefinition == null)
                return false;

            RodlMethodInfo foundMethod = null;
            foreach (var method in fEventSinkDefinition.Methods)
            {
                if (method.Name == name)
                {
                    foundMethod = method;
                    break;
                }
            }
            if (foundMethod == null)
                return false;

            fMessage.InitializeEventMessage(fServerEventChannel, fEventSinkDefinition.Name, foundMethod.Name);
            // Arguments are matched to RODL parameters by position, so args must hold at least as
            // many entries as the method has parameters.
            for (var i = 0; i < foundMethod.Parameters.Length; i++)
            {
                var parameter = foundMethod.Parameters[i];
                fMessage.Write(parameter.Name, args[i], parameter.Type, parameter.Format);
            }
            fMessage.FinalizeMessage();
            fServerEventChannel.DispatchEvent(fMessage, interfaceType, fEventTargets);

            return true;
        }

        public static void Register(Type eventSinkType, RodlTypeDefinition eventSinkDefinition)
        {
            // A second registration for the same type replaces the earlier definition.
            fKnownEventSinkTypes[eventSinkType] = eventSinkDefinition;
        }
    }
}
