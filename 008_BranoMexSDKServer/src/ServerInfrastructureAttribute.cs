/*
 * Marker attribute allowed once per class, inherited by derived classes.
 */
using System;

namespace BranoMex.SDK.Server
{
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
  public class ServerInfrastructureAttribute : Attribute { }
}
