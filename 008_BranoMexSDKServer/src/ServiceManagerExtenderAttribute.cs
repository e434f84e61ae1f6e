using System;

namespace BranoMex.SDK.Server {
  /// <summary>
  /// Attribute to be applied to Services that are targets for a HostServiceProxy assembly
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public class ServiceManagerExtenderAttribute : Attribute {
  }
}
