/*
 * Stands in as the activator for abstract types: it builds its message from the type name when
 * constructed, and every CreateInstance call throws a ServerSetupException.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.SDK.Exceptions;

namespace BranoMex.SDK.Server.CodeFirst
{
    internal sealed class AbstractEntityActivator : ITypeActivator
    {
        private readonly string _errorMessage;

        public AbstractEntityActivator(Type type)
        {
            _errorMessage = "Cannot activate abstract entity " + type.Name;
        }

        public object CreateInstance()
        {
            throw new ServerSetupException(_errorMessage);
        }
    }
}
