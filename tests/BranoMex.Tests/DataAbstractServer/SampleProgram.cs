using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using BranoMex.DataAbstract.Server;
using BranoMex.SDK;
using Xunit;

namespace BranoMex.Tests.DataAbstractServer
{
  /// <summary>
  /// The program (Server/bin, as the build left it) run on a free port of this machine, with the
  /// sample database's schema and connections it ships; a client logs in over its HTTP channel.
  /// </summary>
  public sealed class SampleProgram : IDisposable
  {
    private readonly Process fProcess;
    private readonly string fFolder;

    public SampleProgram()
    {
      Port = BranoMex.Tests.Server.ServerTestHelpers.FreePort();
      fFolder = Path.Combine(Path.GetTempPath(), "bmdaserver-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(fFolder);
      foreach (var file in Directory.GetFiles(ProgramFolder()))
        File.Copy(file, Path.Combine(fFolder, Path.GetFileName(file)));
      File.WriteAllText(Path.Combine(fFolder, "BranoMex.Server.exe.config"),
        "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><configSections>" +
        "<section name=\"ServerConfiguration\" type=\"BranoMex.SDK.Server.ServerConfigurationSection, BranoMex.SDK.Server\" />" +
        "</configSections><ServerConfiguration><ServerChannel type=\"Http\" port=\"" + Port + "\" />" +
        "<ServerMessages><ServerMessage type=\"Bin\" /><ServerMessage type=\"JSON\" /></ServerMessages><SessionManager type=\"Memory\" /></ServerConfiguration></configuration>");
      var info = new ProcessStartInfo("mono", "\"" + Path.Combine(fFolder, "BranoMex.Server.exe") + "\" /cli")
      {
        UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = fFolder,
      };
      info.EnvironmentVariables.Remove("DISPLAY");
      fProcess = Process.Start(info);
      fProcess.OutputDataReceived += (s, e) => { };
      fProcess.BeginOutputReadLine();
      for (var until = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
      {
        try { using (new System.Net.Sockets.TcpClient("127.0.0.1", Port)) break; }
        catch (SocketException) { if (DateTime.UtcNow > until || fProcess.HasExited) throw new InvalidOperationException("The program did not start: " + fProcess.StandardError.ReadToEnd()); }
      }
    }

    public int Port { get; }

    public string ProgramDirectory => fFolder;

    internal static string RepositoryFolder()
    {
      for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
        if (File.Exists(Path.Combine(dir.FullName, "BranoMex.slnx")))
          return dir.FullName;
      throw new DirectoryNotFoundException("BranoMex.slnx");
    }

    private static string ProgramFolder()
    {
      return Directory.GetFiles(Path.Combine(RepositoryFolder(), "Server", "bin"), "BranoMex.Server.exe", SearchOption.AllDirectories)
        .OrderByDescending(File.GetLastWriteTimeUtc).Select(Path.GetDirectoryName).First();
    }

    /// <summary>A client channel and message of its own (so its own session), logged in on the connection.</summary>
    public Client Login(string connection, string password = "demo")
    {
      var client = new Client(new IpHttpClientChannel { TargetUrl = "http://127.0.0.1:" + Port + "/bin" }, new BinMessage());
      client.LoggedIn = new MultiDbLoginServiceV5_Proxy(client.Message, client.Channel, "SampleLoginService")
        .LoginEx("User Id=demo;Password=" + password + ";Connection=" + connection);
      return client;
    }

    public void Dispose()
    {
      try { fProcess.StandardInput.WriteLine(); if (!fProcess.WaitForExit(5000)) fProcess.Kill(); } catch (Exception) { }
      try { Directory.Delete(fFolder, true); } catch (Exception) { }
    }

    public sealed class Client
    {
      public Client(IClientChannel channel, IMessage message) { Channel = channel; Message = message; }
      public IClientChannel Channel { get; }
      public IMessage Message { get; }
      public bool LoggedIn { get; set; }
      public DataAbstractService_Proxy Service => new DataAbstractService_Proxy(Message, Channel, "SampleService");
    }
  }

  /// <summary>
  /// One program for all Data Abstract tests; they run one at a time and apart from the other
  /// tests, since the in-process ones load the process-wide configuration, connections and
  /// session manager.
  /// </summary>
  [CollectionDefinition("Data Abstract program", DisableParallelization = true)]
  public class SampleProgramCollection : ICollectionFixture<SampleProgram> { }
}
