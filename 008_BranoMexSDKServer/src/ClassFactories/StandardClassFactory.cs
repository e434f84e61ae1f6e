using System;

namespace BranoMex.SDK.Server.ClassFactories
{
  /// <summary>
  /// Marks a service whose instances come from a StandardClassFactory: a new instance for every
  /// call, disposed once the call is done.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public class StandardClassFactoryAttribute : Attribute
  {
  }

  public class StandardClassFactory : IClassFactory
  {
    private readonly IServiceActivator fActivator;

    public StandardClassFactory(IServiceActivator activator)
    {
      fActivator = activator;
    }

    public IROService AcquireInstance(Guid clientId)
    {
      return fActivator.CreateInstance();
    }

    public void ReleaseInstance(Guid clientId, IROService serviceInstance)
    {
      var disposable = serviceInstance as IDisposable;
      if (disposable != null)
        disposable.Dispose();
    }
  }
}
