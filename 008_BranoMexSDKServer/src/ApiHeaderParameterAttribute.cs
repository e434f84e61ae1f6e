using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The API Header parameter attribute for REST-like services.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public class ApiHeaderParameterAttribute : Attribute { }
}
