using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Marks a service class that is only a base for others: it is not registered as a service
  /// with the dependency container and cannot be activated itself.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public class AbstractAttribute : Attribute
  {
  }
}
