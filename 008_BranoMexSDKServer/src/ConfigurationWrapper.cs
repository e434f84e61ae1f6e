/*
 * Reaches a configuration type's public static Loaded property and Load methods by reflection.
 * Load tries Load(string, string) first, then a parameterless Load, skipping each once Loaded is
 * true or when the method is absent.
 */
using System;
using System.Reflection;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
  internal sealed class ConfigurationWrapper
  {
    private readonly Type fUnderlyingType;
    private PropertyInfo fLoadedProperty;

    public ConfigurationWrapper(Type type) { fUnderlyingType = type; }

    public bool IsLoaded
    {
      get
      {
        if (fLoadedProperty == null) { fLoadedProperty = fUnderlyingType.GetProperty("Loaded", BindingFlags.Static | BindingFlags.Public); }
        // A type without a Loaded property always counts as not loaded, so both Load overloads may
        // run.
        return fLoadedProperty == null ? false : (bool)fLoadedProperty.GetValue(null, null);
      }
    }

    public void Load(string applicationName, string rodlNamespace)
    {
      this.TryLoad(new Type[] { typeof(string), typeof(string) }, new object[] { applicationName, rodlNamespace });
      this.TryLoad(new Type[] { }, null);
    }

    private void TryLoad(Type[] types, object[] parameters)
    {
      if (this.IsLoaded) { return; }
      var method = fUnderlyingType.GetMethod("Load", types);
      if (method == null) { return; }
      try
      {
        method.Invoke(null, parameters);
      }
      catch (TargetInvocationException x)
      {
        ReflectionHelpers.PreserveStackTrace(x.InnerException);
        // Throws the exception raised inside Load instead of the reflection wrapper, and falls
        // back to the wrapper when there is none.
        throw x.InnerException ?? x;
      }
    }
  }
}
