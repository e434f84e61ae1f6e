using System;

namespace BranoMex.SDK.Server.CodeFirst
{
  /// <summary>
  /// Represents an area of responsibility of a class that is used to create interface implementations by creating proxy types.
  /// </summary>
  public interface IInterfaceProxyBuilder
  {
    /// <summary>
    /// Creates a proxy type for a given interface and delegates implementation to a specified type.
    /// </summary>
    /// <param name="interfaceType">The interface for which a proxy type need to be created.</param>
    /// <param name="implementationType">The type that implements a specified interface, that an instance of a 
    /// proxy type should shim.</param>
    /// <returns>The type of a proxy object that implements a specified interface by shimming to a given
    /// implementation type.</returns>
    Type CreateProxy(Type interfaceType, Type implementationType);
  }
}
