/*
 * Creates service instances by asking Engine.ObjectActivator for the stored type; a result that is
 * not an IROService comes back as null.
 */
using System;

namespace BranoMex.SDK.Server.CodeFirst
{
    internal sealed class DefaultServiceActivator : IServiceActivator
    {
        private readonly Type _serviceType;

        public DefaultServiceActivator(Type type)
        {
            _serviceType = type;
        }

        public IROService CreateInstance()
        {
            return Engine.ObjectActivator.GetInstance(_serviceType) as IROService;
        }
    }
}
