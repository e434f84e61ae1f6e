using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Interface that represents an abstraction over an inversion of control container that provides dependency injection.
  /// </summary>
  public interface IObjectActivator
  {
    /// <summary>
    /// Instantiate an instance of a specified type.
    /// </summary>
    /// <param name="objectType">The type of an instance to instantiate.</param>
    /// <returns>The instance of a specified type.</returns>
    object GetInstance(Type objectType);
  }
}
