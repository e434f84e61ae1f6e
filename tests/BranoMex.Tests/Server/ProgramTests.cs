using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

namespace BranoMex.Tests.Server
{
  /// <summary>
  /// The start exe run as a user runs it: mono BranoMex.Server.exe [switches].
  /// </summary>
  public class ProgramTests
  {
    [Fact]
    public void ShowsHelp()
    {
      var exe = ServerTestHelpers.CopyProgram(null);
      using (var process = ServerTestHelpers.Start("mono", "\"" + exe + "\" /help"))
      {
        var output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(30000));
        Assert.Equal(0, process.ExitCode);
        Assert.Contains("BranoMex.Server", output);
        Assert.Contains("/cli", output);
        Assert.Contains("/install", output);
      }
    }

    [Fact]
    public void InstallNeedsWindows()
    {
      var exe = ServerTestHelpers.CopyProgram(null);
      using (var process = ServerTestHelpers.Start("mono", "\"" + exe + "\" /install /quiet"))
      {
        var output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(30000));
        Assert.Equal(1, process.ExitCode);
        Assert.Contains("needs Windows", output);
      }
    }

    [Fact]
    public void RunsInConsoleOnItsPortUntilEnter()
    {
      var port = ServerTestHelpers.FreePort();
      var exe = ServerTestHelpers.CopyProgram(ServerTestHelpers.Config("SysHttp", port));
      using (var process = ServerTestHelpers.Start("mono", "\"" + exe + "\" /cli", true))
      {
        try
        {
          var banner = process.StandardOutput.ReadLine();
          Assert.Contains("running on port " + port, banner);

          HttpStatusCode status;
          var page = ServerTestHelpers.Get("http://127.0.0.1:" + port + "/", out status, 10);
          Assert.Equal(HttpStatusCode.OK, status);
          Assert.Contains("BranoMex.Server", page);

          process.StandardInput.WriteLine();
          process.StandardInput.Close();
          Assert.True(process.WaitForExit(30000));
          Assert.Equal(0, process.ExitCode);
        }
        finally
        {
          ServerTestHelpers.Kill(process);
        }
      }
    }

    [Fact]
    public void OpensItsWindowUnderX()
    {
      var port = ServerTestHelpers.FreePort();
      var exe = ServerTestHelpers.CopyProgram(ServerTestHelpers.Config("SysHttp", port));
      var display = ":" + (100 + port % 400);
      using (var xvfb = Process.Start(new ProcessStartInfo("Xvfb", display + " -nolisten tcp") { UseShellExecute = false }))
      {
        var info = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardError = true };
        info.EnvironmentVariables["DISPLAY"] = display;
        using (var process = Process.Start(info))
        {
          try
          {
            // The window starts the server as it opens.
            HttpStatusCode status;
            var page = ServerTestHelpers.Get("http://127.0.0.1:" + port + "/", out status, 30);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.False(process.HasExited);
          }
          finally
          {
            ServerTestHelpers.Kill(process);
            ServerTestHelpers.Kill(xvfb);
          }
        }
      }
    }

    [Fact]
    public void RunsUnderMonoService()
    {
      var port = ServerTestHelpers.FreePort();
      var exe = ServerTestHelpers.CopyProgram(ServerTestHelpers.Config("SysHttp", port));
      var dir = Path.GetDirectoryName(exe);
      var lockFile = Path.Combine(dir, "service.lock");
      using (var process = ServerTestHelpers.Start("mono-service", "-d:\"" + dir + "\" -l:\"" + lockFile + "\" \"" + exe + "\""))
      {
        process.WaitForExit(30000);
        int pid = 0;
        try
        {
          HttpStatusCode status;
          ServerTestHelpers.Get("http://127.0.0.1:" + port + "/", out status, 30);
          Assert.Equal(HttpStatusCode.OK, status);
          pid = int.Parse(File.ReadAllText(lockFile).Trim());
        }
        finally
        {
          if (pid == 0 && File.Exists(lockFile))
            int.TryParse(File.ReadAllText(lockFile).Trim(), out pid);
          if (pid != 0)
            ServerTestHelpers.Kill(Process.GetProcessById(pid));
        }
      }
    }
  }
}
