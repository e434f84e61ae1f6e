using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Interface that represents an abstraction over an inversion of control container that provides dependency injection.
  /// </summary>
  public interface IDependencyContainer : IObjectActivator
  {
    /// <summary>
    /// Registers a type with a container to specifically tell the container to inject the instances of this type.
    /// </summary>
    /// <param name="serviceType">A type to register with a container.</param>
    void Register(Type serviceType);

    /// <summary>
    /// Registers an existing instance of a type with a container as singleton.
    /// </summary>
    /// <param name="serviceType">A type to register as singleton.</param>
    /// <param name="instance">An instance of a given type.</param>
    void RegisterSingleton(Type serviceType, object instance);
  }
}
