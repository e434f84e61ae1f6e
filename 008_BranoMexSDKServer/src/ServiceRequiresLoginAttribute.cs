/*
 * Marker attribute with no data, once per class, not inherited.
 */
using System;

namespace BranoMex.SDK.Server
{
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public class ServiceRequiresLoginAttribute : Attribute
  {
  }
}
