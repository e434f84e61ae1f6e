using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The API Querystring parameter attribute for REST-like services.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public class ApiQueryParameterAttribute : Attribute { }
}
