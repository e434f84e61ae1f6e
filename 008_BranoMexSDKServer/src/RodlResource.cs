using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Rodl;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The RODL a server describes itself with: the ".rodl" resources embedded in its assemblies,
  /// plus the RODLs of the registered providers (code-first services). Served at "/rodl".
  /// </summary>
  public class RodlResource
  {
    private const string RODL_EXTENSION = ".rodl";
    private static readonly List<IRodlProvider> fProviders = new List<IRodlProvider>();
    private readonly Assembly fAssembly;

    public RodlResource(Assembly assembly)
    {
      fAssembly = assembly;
    }

    /// <summary>
    /// The first RODL resource of the assembly; NoRodlException when it has none.
    /// </summary>
    public Stream GetRodl()
    {
      var stream = GetRodlResource(fAssembly);
      if (stream == null)
        throw new NoRodlException(fAssembly);
      return stream;
    }

    public static void RegisterRodlProvider(IRodlProvider provider)
    {
      lock (fProviders)
      {
        if (!fProviders.Contains(provider))
          fProviders.Add(provider);
      }
    }

    /// <summary>
    /// The server's whole RODL. With one source it is returned as it is; several are merged
    /// into the first library (entities of a name already present are kept from the first).
    /// </summary>
    public static Stream GetSystemRodl()
    {
      var rodls = new List<Stream>();
      foreach (var assembly in ReflectionHelpers.GetUserAssemblies(false))
      {
        if (assembly.IsDynamic)
          continue;
        var stream = GetRodlResource(assembly);
        if (stream != null)
          rodls.Add(stream);
      }
      lock (fProviders)
      {
        foreach (var provider in fProviders)
          rodls.AddRange(provider.GetRodls());
      }

      if (rodls.Count == 0)
        throw new NoRodlException();
      if (rodls.Count == 1)
        return rodls[0];

      var library = new RodlLibrary(rodls[0]);
      for (int i = 1; i < rodls.Count; i++)
      {
        var other = new RodlLibrary(rodls[i]);
        Merge(library.Structs, other.Structs);
        Merge(library.Arrays, other.Arrays);
        Merge(library.Enums, other.Enums);
        Merge(library.Exceptions, other.Exceptions);
        Merge(library.Services, other.Services);
        Merge(library.EventSinks, other.EventSinks);
      }
      var result = new MemoryStream();
      library.SaveToStream(result, true);
      result.Position = 0;
      return result;
    }

    private static void Merge(EntityCollection target, EntityCollection source)
    {
      foreach (RodlEntity entity in source)
      {
        if (target.FindEntity(entity.Name) == null)
          target.AddEntity(entity);
      }
    }

    private static Stream GetRodlResource(Assembly assembly)
    {
      foreach (var name in assembly.GetManifestResourceNames())
      {
        if (name.EndsWith(RODL_EXTENSION, StringComparison.OrdinalIgnoreCase))
          return StreamHelpers.StreamToSeekableStream(assembly.GetManifestResourceStream(name));
      }
      return null;
    }
  }

  /// <summary>
  /// Serves one RODL library built in code (code-first services).
  /// </summary>
  public class SimpleRodlProvider : IRodlProvider
  {
    private readonly RodlLibrary fLibrary;

    public SimpleRodlProvider(RodlLibrary library)
    {
      fLibrary = library;
    }

    public ICollection<Stream> GetRodls()
    {
      var stream = new MemoryStream();
      fLibrary.SaveToStream(stream, true);
      stream.Position = 0;
      return new Stream[] { stream };
    }
  }

  /// <summary>
  /// A message that gives the RODL in its own format (asked for by GET on its dispatcher path).
  /// </summary>
  public interface IRodlConverter
  {
    Stream Convert(Stream rodl, string format, out string contentType);
  }
}
