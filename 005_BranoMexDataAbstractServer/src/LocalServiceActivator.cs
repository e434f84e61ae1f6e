/*
 * Implements ILocalServiceActivator by passing each acquire and release call, with its session id,
 * straight to Engine.
 */
using System;
using BranoMex.SDK.Server;

namespace BranoMex.DataAbstract.Server
{
    internal sealed class LocalServiceActivator : ILocalServiceActivator
    {
        public object AcquireService(string serviceName, Guid sessionId)
        {
			return Engine.AcquireLocalService(serviceName,sessionId);
        }

        public void ReleaseService(object serviceInstance, Guid sessionId)
        {
			Engine.ReleaseLocalService(serviceInstance,sessionId);
        }
    }
}
