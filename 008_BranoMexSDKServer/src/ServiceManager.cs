using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Server.ClassFactories;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Keeps the services the server can dispatch to. Services generated from a RODL (classes with
  /// [Service(Name, InvokerClass[, ActivatorClass])]) are found in the loaded user assemblies when
  /// a name is first looked up; code-first services are registered by Configuration.
  /// </summary>
  public class ServiceManager : IServiceManager
  {
    private readonly Dictionary<string, ServiceInfo> fServices = new Dictionary<string, ServiceInfo>();
    private readonly HashSet<Assembly> fScannedAssemblies = new HashSet<Assembly>();

    public ServiceInfo FindService(string serviceName)
    {
      if (serviceName == null)
        return null;
      lock (fServices)
      {
        ServiceInfo service;
        if (!fServices.TryGetValue(serviceName, out service))
        {
          RegisterServicesOfLoadedAssemblies();
          fServices.TryGetValue(serviceName, out service);
        }
        return service;
      }
    }

    public ServiceInfo GetService(string serviceName)
    {
      var service = FindService(serviceName);
      if (service == null)
        throw new ServerSetupException(String.Format("Service '{0}' is not registered.", serviceName));
      return service;
    }

    public ServiceInfo[] GetServices()
    {
      lock (fServices)
      {
        RegisterServicesOfLoadedAssemblies();
        return fServices.Values.ToArray();
      }
    }

    public ServiceInfo RegisterService(Type serviceType)
    {
      var attribute = (ServiceAttribute)Attribute.GetCustomAttribute(serviceType, typeof(ServiceAttribute), false);
      if (attribute == null || attribute.InvokerClass == null)
        throw new ServerSetupException(String.Format("Type '{0}' has no Service attribute with an invoker class.", serviceType.FullName));

      var activator = attribute.ActivatorClass != null
        ? (IServiceActivator)Activator.CreateInstance(attribute.ActivatorClass)
        : new CodeFirst.DefaultServiceActivator(serviceType);
      return RegisterService(attribute.Name ?? serviceType.Name, serviceType, activator, new StaticServiceInvoker(attribute.InvokerClass));
    }

    public ServiceInfo RegisterService(string serviceName, Type serviceType, IServiceActivator activator, IServiceInvoker invoker)
    {
      var isAbstract = TypeHelpers.IsAttributeDefined(serviceType, typeof(AbstractAttribute), false);
      var service = new ServiceInfo(serviceName, serviceType, invoker, new StandardClassFactory(activator), isAbstract);
      lock (fServices)
        fServices[serviceName] = service;
      return service;
    }

    private void RegisterServicesOfLoadedAssemblies()
    {
      foreach (var assembly in ReflectionHelpers.GetUserAssemblies(false))
      {
        if (!fScannedAssemblies.Add(assembly) || assembly.IsDynamic)
          continue;
        var types = ReflectionHelpers.GetExportedTypes(assembly);
        if (types == null)
          continue;
        foreach (var type in types)
        {
          if (!type.IsClass)
            continue;
          var attribute = (ServiceAttribute)Attribute.GetCustomAttribute(type, typeof(ServiceAttribute), false);
          // Code-first services (no invoker class) are registered by Configuration.Load.
          if (attribute == null || attribute.InvokerClass == null)
            continue;
          var name = attribute.Name ?? type.Name;
          if (!fServices.ContainsKey(name))
            RegisterService(type);
        }
      }
    }
  }
}
