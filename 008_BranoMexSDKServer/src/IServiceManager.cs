/*
 * Registry of services by name. Services are registered from a type alone or with an explicit
 * name, activator and invoker, then looked up singly or listed.
 */
using System;
using BranoMex.SDK.Server.ClassFactories;

namespace BranoMex.SDK.Server
{
  public interface IServiceManager
  {
    ServiceInfo FindService(string serviceName);
    ServiceInfo RegisterService(Type serviceType); // For .NET; not compatible with Silverlight or Compact Framework
    ServiceInfo RegisterService(string serviceName, Type serviceType, IServiceActivator activator, IServiceInvoker invoker);
    ServiceInfo GetService(string serviceName);
    ServiceInfo[] GetServices();
  }
}
