/*
 * Holds process-wide, static configuration of database profiles and data providers parsed from one
 * XML document. Load looks for a DataAbstract.daConfig file next to the entry assembly and
 * otherwise falls back to a configuration retrieved through ConfigurationAccess. Every loading
 * path ends in LoadFromXml, which clears and refills both collections. The two collection
 * properties throw until a load has succeeded, so one of the Load variants must run first.
 */
using System;
using System.Reflection;
using System.Xml;
using System.IO;
using BranoMex.Common.Collections;

namespace BranoMex.DataAbstract.Server
{
  public static class Configuration
  {
    /// <summary>
    /// Set by LoadFromXml and cleared again if parsing throws; both collection properties check it
    /// through CheckLoaded.
    /// </summary>
    private static bool _loaded = false;
    private static readonly NamedObjectCollection<DataProviderInfo> _dataProviders = new NamedObjectCollection<DataProviderInfo>();
    private static readonly NamedObjectCollection<DatabaseProfile> _databaseProfiles = new NamedObjectCollection<DatabaseProfile>();

    private static void CheckLoaded()
    {
      if(!_loaded)
      {
        throw new DAConfigurationException("Configuration has not been loaded yet");
      }
    }
    
    public static NamedObjectCollection<DataProviderInfo> DataProviders
    {
      get
      {
        CheckLoaded();
        return _dataProviders;
      }
    }
    
    public static NamedObjectCollection<DatabaseProfile> DatabaseProfiles
    {
      get
      {
        CheckLoaded();
        return _databaseProfiles;
      }
    }
    
    public static bool Loaded { get { return _loaded; } }
    
    public static void Load()
    {
      // GetEntryAssembly can be null (no managed entry point), in which case the file lookup is
      // skipped and the resource is used.
      Assembly assembly = Assembly.GetEntryAssembly();
      if (assembly != null)
      {
        string configFile = Path.Combine(Path.GetDirectoryName(assembly.Location), @"DataAbstract.daConfig");
        if (File.Exists(configFile))
        {
          LoadFromFile(configFile);
          return;
        }
      }
      LoadFromResource();
    }
    
    public static void LoadFromFile()
    {
      LoadFromFile("");
    }
    
    public static void LoadFromFile(string filename)
    {
      string fileToLoad;
      if (string.IsNullOrEmpty(filename))
      {
        // Same default path as Load, but without an existence check, so a missing file makes
        // XmlDocument.Load throw.
        fileToLoad = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), @"DataAbstract.daConfig");
      }
      else
      {
        fileToLoad = filename;
      }
      
      XmlDocument configFile = new XmlDocument();
      configFile.Load(fileToLoad);

      LoadFromXml(configFile);
    }
    
    public static void LoadFromResource()
    {
      LoadFromResource("");
    }
    
    public static void LoadFromResource(string resourceName)
    {
      XmlDocument configFile = string.IsNullOrEmpty(resourceName)
        ? ConfigurationAccess.RetrieveConfiguration()
        : ConfigurationAccess.RetrieveConfiguration(resourceName, null);
      
      LoadFromXml(configFile);
    }
    
    public static void LoadFromXml(XmlDocument xml)
    {
      // Set before parsing; the catch resets it so any exception from a constructor or Validate
      // leaves Loaded false and is rethrown unchanged.
      _loaded = true;
      try
      {
        _databaseProfiles.Clear();
        XmlNodeList databaseProfilesList = xml.GetElementsByTagName("DatabaseProfiles");
        // Only exactly one DatabaseProfiles element is read; zero or several leave the profile
        // collection empty.
        if (databaseProfilesList.Count == 1)
        {
          XmlNode databaseProfiles = databaseProfilesList[0];

          if (databaseProfiles != null)
          {
            foreach (XmlNode node in databaseProfiles)
            {
              // Each child element becomes one profile named after its tag, with the collection
              // passed as the name-change listener; Validate runs before Add.
              DatabaseProfile databaseProfile = new DatabaseProfile(node, _databaseProfiles);
              databaseProfile.Validate();
              _databaseProfiles.Add(databaseProfile);
            }
          }
        }

        _dataProviders.Clear();
        databaseProfilesList = xml.GetElementsByTagName("KnownDrivers");
        // KnownDrivers wins; KnownProviders is read only when no KnownDrivers element exists.
        if (databaseProfilesList == null || databaseProfilesList.Count == 0)
        {
          databaseProfilesList = xml.GetElementsByTagName("KnownProviders");
        }
        // As with profiles, exactly one container element is required or the provider collection
        // stays empty.
        if(databaseProfilesList.Count == 1)
        {
          XmlNode knownDrivers = databaseProfilesList[0];
          if(knownDrivers != null)
          {
            foreach(XmlNode node in knownDrivers)
            {
              DataProviderInfo driverInfo = new DataProviderInfo(node, _dataProviders);
              driverInfo.Validate();
              _dataProviders.Add(driverInfo);
            }
          }
        }
      }

      catch(Exception)
      {
        _loaded = false;
        throw;
      }
    }
    
  }
}
