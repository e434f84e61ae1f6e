using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// The test classes run one after the other: Mono 6.8 was seen to crash once while loading types
// on several test threads at the same time, and in sequence the run takes a few seconds longer.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BranoMex.Tests.Server
{
  internal static class ServerTestHelpers
  {
    public static int FreePort()
    {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      var port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    /// <summary>
    /// The start exe as the build left it (Server/bin/&lt;configuration&gt;/net48), copied to a
    /// new folder so that each test gives it its own app.config.
    /// </summary>
    public static string CopyProgram(string config)
    {
      var source = FindProgramDirectory(new Uri(typeof(ServerTestHelpers).Assembly.CodeBase).LocalPath)
        ?? FindProgramDirectory(Environment.CurrentDirectory);
      var target = Path.Combine(Path.GetTempPath(), "bmserver-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(target);
      foreach (var file in Directory.GetFiles(source))
        File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
      var exe = Path.Combine(target, "BranoMex.Server.exe");
      if (config != null)
        File.WriteAllText(exe + ".config", config);
      return exe;
    }

    private static string FindProgramDirectory(string start)
    {
      // Up from the test's own folder to the repository root, then the newest build of the exe.
      for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
      {
        var bin = Path.Combine(dir.FullName, "Server", "bin");
        if (!File.Exists(Path.Combine(dir.FullName, "BranoMex.slnx")) || !Directory.Exists(bin))
          continue;
        return Directory.GetFiles(bin, "BranoMex.Server.exe", SearchOption.AllDirectories)
          .OrderByDescending(File.GetLastWriteTimeUtc).Select(Path.GetDirectoryName).FirstOrDefault();
      }
      return null;
    }

    public static string Config(string channelType, int port)
    {
      return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n" +
        "    <section name=\"ServerConfiguration\" type=\"BranoMex.SDK.Server.ServerConfigurationSection, BranoMex.SDK.Server\" />\n" +
        "  </configSections>\n  <ServerConfiguration>\n" +
        "    <ServerChannel type=\"" + channelType + "\" port=\"" + port + "\" />\n" +
        "    <ServerMessages>\n      <ServerMessage type=\"Bin\" />\n      <ServerMessage type=\"JSON\" />\n    </ServerMessages>\n" +
        "    <SessionManager type=\"Memory\" />\n  </ServerConfiguration>\n</configuration>\n";
    }

    public static Process Start(string fileName, string arguments, bool redirectInput = false)
    {
      var info = new ProcessStartInfo(fileName, arguments)
      {
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
        RedirectStandardInput = redirectInput,
      };
      info.EnvironmentVariables.Remove("DISPLAY");
      return Process.Start(info);
    }

    /// <summary>
    /// GETs the url until it answers or the time is up; returns the status code and body.
    /// </summary>
    public static string Get(string url, out HttpStatusCode status, int waitSeconds = 0)
    {
      var until = DateTime.UtcNow.AddSeconds(waitSeconds);
      while (true)
      {
        try
        {
          var request = (HttpWebRequest)WebRequest.Create(url);
          request.Timeout = 10000;
          return Answer(request, out status);
        }
        catch (WebException) when (DateTime.UtcNow < until)
        {
          Thread.Sleep(250);
        }
      }
    }

    /// <summary>The status code and body of the request's answer, an error status included.</summary>
    public static string Answer(HttpWebRequest request, out HttpStatusCode status)
    {
      HttpWebResponse response;
      try
      {
        response = (HttpWebResponse)request.GetResponse();
      }
      catch (WebException ex) when (ex.Response != null)
      {
        response = (HttpWebResponse)ex.Response;
      }
      using (response)
      using (var reader = new StreamReader(response.GetResponseStream()))
      {
        status = response.StatusCode;
        return reader.ReadToEnd();
      }
    }

    public static void Kill(Process process)
    {
      try
      {
        if (!process.HasExited)
          process.Kill();
      }
      catch (InvalidOperationException)
      {
      }
    }
  }
}
