/*
 * Finds each exported type marked with ServerConfigurationAttribute in the user assemblies and,
 * for each one not yet loaded, runs its static Load through ConfigurationWrapper with the two
 * strings given at construction. Load enumerates the entry assembly's exported types before it
 * starts that scan.
 */
using System;
using System.Reflection;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
  public sealed class ConfigurationLoader
  {
    private readonly string _applicationName;
    private readonly string _rodlNamespace;

    public ConfigurationLoader(string applicationName, string rodlNamespace)
    {
      _applicationName = applicationName;
      _rodlNamespace = rodlNamespace;
    }

    private void WarmUpReferences()
    {
      var entryAssembly = Assembly.GetEntryAssembly();
      // The returned types are discarded; the call is made only for its side effects, before the
      // assembly scan runs.
      if (entryAssembly != null) { ReflectionHelpers.GetExportedTypes(entryAssembly); }
    }

    private bool IsConfigurationType(Type type) { return TypeHelpers.IsAttributeDefined(type, typeof(ServerConfigurationAttribute)); }

    private void LoadConfiguration(Type type)
    {
      var configuration = new ConfigurationWrapper(type);
      if (!configuration.IsLoaded) { configuration.Load(_applicationName, _rodlNamespace); }
    }

    private void LoadConfiguration()
    {
      var assemblies = ReflectionHelpers.GetUserAssemblies(false);
      // A null assembly list or a null type list is skipped rather than treated as an error.
      if (assemblies != null)
      {
        foreach (var assembly in assemblies)
        {
          var exportedTypes = ReflectionHelpers.GetExportedTypes(assembly);
          if (exportedTypes != null)
          {
            foreach (var exportedType in exportedTypes)
            {
              if (!IsConfigurationType(exportedType)) { continue; }
              LoadConfiguration(exportedType);
            }
          }
        }
      }
    }

    public void Load()
    {
      this.WarmUpReferences();
      this.LoadConfiguration();
    }
  }
}
