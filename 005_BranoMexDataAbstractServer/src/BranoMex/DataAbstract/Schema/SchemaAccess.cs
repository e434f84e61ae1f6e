namespace BranoMex.DataAbstract.Schema
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Reflection;
  using System.Xml;
  using BranoMex.Common.Xml;
  using BranoMex.DataAbstract.Server;

  /// <summary>
  /// Loads service schemas by name, once per process: a .daSchema file beside the program (or in
  /// the working folder), else a .daSchema resource of the program's assembly.
  /// </summary>
  public static class SchemaAccess
  {
    /// <summary>
    /// Keys ignore case, so "Orders" and "orders" share one entry.
    /// </summary>
    private static readonly Dictionary<string, ServiceSchema> fCache = new Dictionary<string, ServiceSchema>(StringComparer.OrdinalIgnoreCase);

    public static ServiceSchema RetrieveCachedSchema(string name)
    {
      // The lock is held during the load, so parallel first requests for a name load it once;
      // requests for other names wait meanwhile.
      lock (fCache)
      {
        ServiceSchema result;
        if (!fCache.TryGetValue(name, out result))
        {
          result = RetrieveSchema(name);
          fCache[name] = result;
        }
        return result;
      }
    }

    public static ServiceSchema RetrieveSchema(string name)
    {
      var result = new ServiceSchema();
      string fileName = name + SchemaConstants.DaSchemaExt;
      Assembly entry = Assembly.GetEntryAssembly();
      // Folders are tried in this order and the first file found wins. With no entry assembly, the
      // first folder is skipped.
      foreach (string folder in new[] { entry == null ? null : Path.GetDirectoryName(entry.Location), AppDomain.CurrentDomain.BaseDirectory, Environment.CurrentDirectory })
      {
        if (folder != null && File.Exists(Path.Combine(folder, fileName)))
        {
          ((IXmlSerializable)result).LoadFromFile(Path.Combine(folder, fileName));
          return result;
        }
      }
      // The assembly resource is read only when no folder had the file.
      XmlDocument xml = ResourceAccess.RetrieveXmlResource(name, entry, SchemaConstants.DaSchemaExt);
      if (xml == null)
        throw new DASchemaException("Schema {0} not found", name);
      ((IXmlSerializable)result).LoadFromXml(xml);
      return result;
    }
  }
}
