/*
 * Collects the components held in a non-public instance field named "components" (matched ignoring
 * case). The search reads that field on the object's runtime type and then walks up its base types
 * until maxAncestor is reached. A type filter keeps only components that are instances of at least
 * one listed type.
 */
namespace BranoMex.Common
{
  using System;
  using System.Reflection;
  using System.Collections;

  using BranoMex.SDK.Helpers;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Xml.Serialization;

  public static class ComponentsUtils
  {
    private static void ListComponents(object source, Type type, Type[] typeFilter, Type maxAncestor, IList<object> components)
    {
      // Also ends the recursion once BaseType runs out, for example when maxAncestor is not in the
      // chain.
      if ((source == null) || (type == null))
      {
        return;
      }

      // DeclaredOnly makes each level read just its own field, so a field is not picked up twice
      // through inheritance.
      FieldInfo containerField = type.GetField("components", BindingFlags.IgnoreCase | BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance);
      if (containerField != null)
      {
        // A field of any other type throws InvalidCastException.
        Container container = (Container)containerField.GetValue(source);
        if (container != null)
        {
          // A null or empty filter means every component is taken.
          if ((typeFilter != null) && (typeFilter.Length > 0))
          {
            ComponentCollection componentsCol = container.Components;
            if (componentsCol != null)
            {
              foreach (Component component in componentsCol)
              {
                for (int i = 0; i < typeFilter.Length; i++)
                {
                  if (typeFilter[i].IsInstanceOfType(component))
                  {
                    components.Add(component);
                    // The break makes a component that matches several filter types get added only
                    // once.
                    break;
                  }
                }
              }
            }
          }
          else
          {
            ComponentCollection componentsCol = container.Components;
            if (componentsCol != null)
            {
              foreach (Component component in componentsCol)
              {
                components.Add(component);
              }
            }
          }
        }
      }

      // The check comes after this level is read, so maxAncestor's own field is included.
      if (type != maxAncestor)
      {
        ListComponents(source, type.UnderlyingSystemType.BaseType, typeFilter, maxAncestor, components);
      }
    }

    public static IList<object> GetComponents(object @object, Type[] typeFilter, Type maxAncestor)
    {
      List<object> result = new List<object>();

      // A null @object throws NullReferenceException at GetType.
      ListComponents(@object, @object.GetType(), typeFilter, maxAncestor, result);
      return result;
    }

    public static IList<object> GetComponents(object @object)
    {
      // Uses an empty filter and typeof(object), so every component from every level is returned.
      return GetComponents(@object, new Type[] { }, typeof(object));
    }
  }
}
