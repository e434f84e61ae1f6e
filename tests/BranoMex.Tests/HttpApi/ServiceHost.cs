using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BranoMex.Tests.Server;

namespace BranoMex.Tests.HttpApi
{
  /// <summary>
  /// A server program with its own services, as a user builds one: ServiceHost.Program.cs (with
  /// ServiceHost.rodl) compiled into an exe beside a copy of the start exe's assemblies, given its
  /// app.config and run with /cli. Dispose presses Enter.
  /// </summary>
  internal sealed class ServiceHost : IDisposable
  {
    private readonly string fFolder;
    private readonly Process fProcess;

    public ServiceHost(string config, Action<string> prepareFolder = null)
    {
      fFolder = Path.GetDirectoryName(ServerTestHelpers.CopyProgram(null));
      var exe = Path.Combine(fFolder, "ServiceHost.exe");
      Compile(exe, fFolder);
      File.WriteAllText(exe + ".config", config);
      if (prepareFolder != null)
        prepareFolder(fFolder);
      fProcess = ServerTestHelpers.Start("mono", "\"" + exe + "\" /cli", true);
      var banner = fProcess.StandardOutput.ReadLine();
      if (banner == null || !banner.Contains("running on port"))
      {
        ServerTestHelpers.Kill(fProcess);
        throw new InvalidOperationException("The program did not start: " + banner + fProcess.StandardError.ReadToEnd());
      }
    }

    public string Folder
    {
      get { return fFolder; }
    }

    /// <summary>
    /// Compiles ServiceHost.Program.cs with its RODL into output (an exe, or a library for a web
    /// application's bin folder) against the SDK assemblies of the folder given.
    /// </summary>
    public static void Compile(string output, string sdkFolder)
    {
      var sourceDirectory = SourceDirectory("HttpApi");
      var source = Path.Combine(sourceDirectory, "ServiceHost.Program.cs");
      var parameters = new CompilerParameters(new[] { "System.dll", Path.Combine(sdkFolder, "BranoMex.SDK.dll"), Path.Combine(sdkFolder, "BranoMex.SDK.Server.dll") }, output)
      {
        GenerateExecutable = output.EndsWith(".exe", StringComparison.OrdinalIgnoreCase),
        CompilerOptions = "/define:SERVICE_HOST",
      };
      parameters.EmbeddedResources.Add(Path.Combine(sourceDirectory, "ServiceHost.rodl"));
      using (var compiler = new Microsoft.CSharp.CSharpCodeProvider())
      {
        var result = compiler.CompileAssemblyFromFile(parameters, source);
        if (result.Errors.HasErrors)
          throw new InvalidOperationException(String.Join("\n", result.Errors.Cast<CompilerError>().Select(e => e.ToString())));
      }
    }

    /// <summary>The test sources' folder of an area (the files the tests copy or compile).</summary>
    public static string SourceDirectory(string area)
    {
      for (var dir = new DirectoryInfo(new Uri(typeof(ServiceHost).Assembly.CodeBase).LocalPath); dir != null; dir = dir.Parent)
      {
        if (File.Exists(Path.Combine(dir.FullName, "BranoMex.slnx")))
          return Path.Combine(dir.FullName, "tests", "BranoMex.Tests", area);
      }
      throw new DirectoryNotFoundException("BranoMex.slnx");
    }

    public void Dispose()
    {
      try
      {
        fProcess.StandardInput.WriteLine();
        fProcess.StandardInput.Close();
        if (!fProcess.WaitForExit(30000))
          ServerTestHelpers.Kill(fProcess);
      }
      finally
      {
        fProcess.Dispose();
        try
        {
          Directory.Delete(fFolder, true);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
      }
    }

    public static string Config(string channelType, int port, string moreElements)
    {
      return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n" +
        "    <section name=\"ServerConfiguration\" type=\"BranoMex.SDK.Server.ServerConfigurationSection, BranoMex.SDK.Server\" />\n" +
        "  </configSections>\n  <ServerConfiguration>\n" +
        "    <ServerChannel type=\"" + channelType + "\" port=\"" + port + "\" />\n" +
        "    <ServerMessages>\n      <ServerMessage type=\"Bin\" />\n      <ServerMessage type=\"JSON\" />\n    </ServerMessages>\n" +
        "    <SessionManager type=\"Memory\" />\n" + moreElements + "\n  </ServerConfiguration>\n</configuration>\n";
    }
  }
}
