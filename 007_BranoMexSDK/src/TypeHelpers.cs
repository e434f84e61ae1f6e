using System;
using System.Collections.Generic;
using System.Reflection;

namespace BranoMex.SDK
{
  public static class TypeHelpers
  {
    public static string GetTypeName(Type type)
    {
      var result = type.Name;
      if (type.IsGenericType) {
        var index = result.IndexOf('`');
        if (index > 0) {
          // For example, List`1 of Int32 becomes "ListInt32". Only each argument's own Name is
          // added, so nested generic arguments are not expanded.
          result = result.Remove(index, result.Length - index);
        }

        var args = type.GetGenericArguments();
        for (var i = 0; i < args.Length; i++)
          result += args[i].Name;
      }
      return result;
    }

    public static bool IsAttributeDefined(Type type, Type attributeType)
    {
      return IsAttributeDefined(type, attributeType, true);
    }

    public static bool IsAttributeDefined(Type type, Type attributeType, bool inherit)
    {
      try {
        return Attribute.IsDefined(type, attributeType, inherit);
      }
      catch (TypeLoadException) {
        // Catch types that could not be loaded and just assume they do not have attribute.
        return false;
      }
      catch (System.IO.FileNotFoundException) {
        // Catch types that could not be loaded and just assume they do not have attribute.
        return false;
      }
      catch (Exception ex) {
        // Other failures are rethrown with their original stack; only these load errors count as
        // no attribute.
        if (ex is System.Reflection.ReflectionTypeLoadException)
          // Catch types that could not be loaded and just assume they do not have attribute.
          return false;
        if (ex is System.IO.FileLoadException)
          // Catch types that could not be loaded and just assume they do not have attribute.
          return false;
        throw;
      }
    }
    
    public static T GetCustomAttribute<T>(Type type, bool inherit) where T: Attribute
    {
      // Yields null when absent. It throws AmbiguousMatchException if several matching attributes
      // exist.
      return Attribute.GetCustomAttribute(type, typeof(T), inherit) as T;
    }
    
    public static T GetCustomAttribute<T>(Type type) where T: Attribute
    {
      return GetCustomAttribute<T>(type, true);
    }
    
    public static T GetCustomAttribute<T>(MemberInfo member, bool inherit) where T: Attribute
    {
      object[] attributes = member.GetCustomAttributes(typeof(T), inherit);
      return attributes.Length == 0 ? null : attributes[0] as T;
    }
    
    public static T GetCustomAttribute<T>(ParameterInfo member, bool inherit) where T: Attribute
    {
      object[] attributes = member.GetCustomAttributes(typeof(T), inherit);
      return attributes.Length == 0 ? null : attributes[0] as T;
    }

    public static T[] GetCustomAttributes<T>(Type type, bool inherit) where T: Attribute
    {
      try {
        // The cast holds because the runtime returns an array typed as the requested attribute
        // type, not a plain object array.
        return (T[])type.GetCustomAttributes(typeof(T), inherit);
      }
      catch (TypeLoadException) {
        // Catch types that could not be loaded and just assume they do not have attribute.
        return new T[] { };
      }
      catch (System.IO.FileNotFoundException) {
        // Catch types that could not be loaded and just assume they do not have attribute.
        return new T[] { };
      }
      catch (Exception ex) {
        if (ex is System.Reflection.ReflectionTypeLoadException)
          // Catch types that could not be loaded and just assume they do not have attribute.
          return new T[] { };
        if (ex is System.IO.FileLoadException)
          // Catch types that could not be loaded and just assume they do not have attribute.
          return new T[] { };
        throw;
      }
    }
    
    public static T[] GetCustomAttributes<T>(MemberInfo member, bool inherit) where T: Attribute
    {
      object[] attributes = member.GetCustomAttributes(typeof(T), inherit);
      // Gives null rather than an empty array when nothing matches, so callers must check for
      // null.
      return attributes.Length == 0 ? null : attributes as T[];
    }

    public static Type GetGenericArgument(Type type)
    {
      // Throws if the type has no generic arguments.
      return type.GetGenericArguments()[0];
    }

    public static Type GetBaseGenericArgument(Type type)
    {
      // Requires a generic base type; otherwise BaseType or the indexing throws.
      return type.BaseType.GetGenericArguments()[0];
    }

    public static IEnumerable<PropertyInfo> GetAllProperties(Type type)
    {
      return type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
    }

    public static bool IsMethodDefined(Type type, string methodName, bool inherit)
    {
      if (type == null)
        return false;

      BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
      if (!inherit)
        flags |= BindingFlags.DeclaredOnly;
      // Only public instance methods are searched. An overloaded name throws
      // AmbiguousMatchException.
      return type.GetMethod(methodName, flags) != null;
    }
  }
}
