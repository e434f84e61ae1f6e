/*
 * Reflection helpers that turn CLR types and members into the types LINQ expression code works
 * with: the declared type of a field, property or event, the IEnumerable<T> a type implements, and
 * the nullable or non-nullable form of a type. GetElementType builds on FindEnumerable, and
 * GetNonNullable builds on IsNullableType.
 */
namespace BranoMex.DataAbstract.Linq {
  using System;
  using System.Collections.Generic;
  using System.Reflection;

  internal static class Utilities {
    public static Type GetMemberType(MemberInfo member) {
      FieldInfo fi = member as FieldInfo;
      if (fi != null) {
        return fi.FieldType;
      }
      PropertyInfo pi = member as PropertyInfo;
      if (pi != null) {
        return pi.PropertyType;
      }
      EventInfo ei = member as EventInfo;
      if (ei != null) {
        return ei.EventHandlerType;
      }
      // Any other member kind, such as a method or constructor, yields null.
      return null;
    }

    public static Type FindEnumerable(Type type) {
      // String implements IEnumerable<char>, so it is rejected here to keep it a scalar rather
      // than a sequence of chars.
      if (type == typeof(string))
        return null;

      while (type != null) {
        if (type.IsGenericType) {
          // Each generic argument T is tried; for List<int>, IEnumerable<int> is assignable from
          // List<int> and is returned.
          foreach (Type arg in type.GetGenericArguments()) {
            var enumerableType = typeof(IEnumerable<>).MakeGenericType(arg);
            if (enumerableType.IsAssignableFrom(type)) {
              return enumerableType;
            }
          }
        }

        if (type.IsArray) {
          return typeof(IEnumerable<>).MakeGenericType(type.GetElementType());
        }

        // Interfaces are searched recursively, which finds IEnumerable<T> on non-generic classes
        // too.
        foreach (var inB in type.GetInterfaces()) {
          Type ienum = FindEnumerable(inB);
          if (ienum != null) {
            return ienum;
          }
        }

        type = type.BaseType;
        // The walk stops before object, and null is returned when no IEnumerable<T> turns up.
        if (type == typeof(object))
          break;
      }

      return null;
    }

    public static Type GetElementType(Type type) {
      Type seqType = FindEnumerable(type);
      // A type that is not a sequence is its own element type, so int stays int.
      if (seqType == null)
        return type;
      return TypeHelpers.GetGenericArgument(seqType);
    }

    public static Type GetSequenceType(Type type) { return typeof(IEnumerable<>).MakeGenericType(type); }

    public static Type GetNonNullable(Type type) {
      if (IsNullableType(type)) {
        return (TypeHelpers.GetGenericArgument(type));
      }
      return type;
    }

    public static bool IsNullableType(Type type) {
      return type != null
             && type.IsGenericType
             && type.GetGenericTypeDefinition() == typeof(System.Nullable<>);
    }

    public static bool IsNullableAssignable(Type type) {
      // Reference types always accept null, but value types do so only as Nullable<T>: int? gives
      // true and int gives false.
      return type.IsValueType ? IsNullableType(type) : true;
    }
  }

}
