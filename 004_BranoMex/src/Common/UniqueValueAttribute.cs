/*
 * An attribute with no members or AttributeUsage, so it carries nothing but its presence.
 */
namespace BranoMex.Common
{
  using System;

  public class UniqueValueAttribute : Attribute
  {
  }
}
