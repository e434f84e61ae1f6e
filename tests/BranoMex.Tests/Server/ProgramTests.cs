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
  public class ProgramTests : IDisposable
  {
    private readonly System.Collections.Generic.List<string> fCopies = new System.Collections.Generic.List<string>();

    private string CopyProgram(string config)
    {
      var exe = ServerTestHelpers.CopyProgram(config);
      fCopies.Add(Path.GetDirectoryName(exe));
      return exe;
    }

    public void Dispose()
    {
      foreach (var copy in fCopies)
      {
        // Cleanup errors are swallowed so that a copy still in use cannot turn a passed test into
        // a failure.
        try
        {
          Directory.Delete(copy, true);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
      }
    }

    [Fact]
    public void ShowsHelp()
    {
      var exe = CopyProgram(null);
      using (var process = ServerTestHelpers.Start("mono", "\"" + exe + "\" /help"))
      {
        // Output is read to the end before waiting, so a full pipe cannot keep the exe from
        // exiting.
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
      var exe = CopyProgram(null);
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
      var exe = CopyProgram(ServerTestHelpers.Config("SysHttp", port));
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

          // The empty line is the Enter that ends /cli.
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
    public void OpensItsWindowUnderXAndStopsAndStartsTheServerFromIt()
    {
      var port = ServerTestHelpers.FreePort();
      var exe = CopyProgram(ServerTestHelpers.Config("SysHttp", port));
      Process xvfb = null;
      if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
      {
        // Ties the display number to the port so concurrent runs on different free ports mostly
        // get different X displays, always between :100 and :499. For example, port 50123 gives
        // 50123 % 400 = 123, so the display is ":223". Ports exactly 400 apart share a display.
        var display = ":" + (100 + port % 400);
        xvfb = Process.Start(new ProcessStartInfo("Xvfb", display + " -nolisten tcp") { UseShellExecute = false });
        // Set in this process because the server domain created below runs in the same process and
        // reads DISPLAY from it.
        Environment.SetEnvironmentVariable("DISPLAY", display);
      }
      try
      {
        // The exe runs in an application domain of its own (its entry assembly, its app.config),
        // while the window's tray menu is clicked from here.
        var domain = AppDomain.CreateDomain("server", null, new AppDomainSetup
        {
          ApplicationBase = Path.GetDirectoryName(exe),
          ConfigurationFile = exe + ".config",
        });
        try
        {
          var window = (WindowDriver)domain.CreateInstanceFromAndUnwrap(new Uri(typeof(WindowDriver).Assembly.CodeBase).LocalPath, typeof(WindowDriver).FullName);
          var states = window.Run(exe, "http://127.0.0.1:" + port + "/");
          Assert.Equal("window open, serving; stopped, not serving; started, serving; closed with 0", states);
        }
        finally
        {
          AppDomain.Unload(domain);
        }
      }
      finally
      {
        if (xvfb != null)
        {
          // Unset again so later tests see no DISPLAY and start an Xvfb of their own, instead of
          // using this one after it is killed.
          Environment.SetEnvironmentVariable("DISPLAY", null);
          ServerTestHelpers.Kill(xvfb);
        }
      }
    }

    /// <summary>
    /// Runs the exe's Main in its domain and, once the window is open, clicks its start/stop
    /// menu item twice and closes it, noting whether the server answers each time.
    /// </summary>
    public class WindowDriver : MarshalByRefObject
    {
      public string Run(string exe, string url)
      {
        var states = new System.Collections.Generic.List<string>();
        var driver = new System.Threading.Thread(() =>
        {
          // Polls for up to 300 × 100 ms = 30 s for Main to open its form. If no form opens,
          // OpenForms[0] throws on this thread.
          for (int i = 0; i < 300 && System.Windows.Forms.Application.OpenForms.Count == 0; i++)
            System.Threading.Thread.Sleep(100);
          var form = System.Windows.Forms.Application.OpenForms[0];
          // The handler is non-public on the base form, so it is reached by reflection. Each call
          // toggles the server: the first stops it, the second starts it again.
          var click = typeof(BranoMex.SDK.Forms.ServerBaseForm).GetMethod("ServerControlMenuItem_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
          states.Add("window open, " + Serving(url));
          // Invoke runs the click on the form's own UI thread, which is the one inside
          // ExecuteAssembly.
          form.Invoke((Action)(() => click.Invoke(form, new object[] { null, EventArgs.Empty })));
          states.Add("stopped, " + Serving(url));
          form.Invoke((Action)(() => click.Invoke(form, new object[] { null, EventArgs.Empty })));
          states.Add("started, " + Serving(url));
          form.Invoke((Action)form.Close);
        });
        driver.Start();
        // ExecuteAssembly blocks this thread until the exe's Main returns, which happens only
        // after the driver closes the form. The driver thread therefore has to be started first,
        // and joined only afterwards.
        var exitCode = AppDomain.CurrentDomain.ExecuteAssembly(exe, new string[0]);
        driver.Join();
        states.Add("closed with " + exitCode);
        return String.Join("; ", states.ToArray());
      }

      private static string Serving(string url)
      {
        try
        {
          HttpStatusCode status;
          ServerTestHelpers.Get(url, out status);
          return status == HttpStatusCode.OK ? "serving" : "answering " + status;
        }
        catch (WebException)
        {
          return "not serving";
        }
      }
    }

    [Fact]
    public void RunsUnderMonoService()
    {
      var port = ServerTestHelpers.FreePort();
      var exe = CopyProgram(ServerTestHelpers.Config("SysHttp", port));
      var dir = Path.GetDirectoryName(exe);
      var lockFile = Path.Combine(dir, "service.lock");
      using (var process = ServerTestHelpers.Start("mono-service", "-d:\"" + dir + "\" -l:\"" + lockFile + "\" \"" + exe + "\""))
      {
        // The launched mono-service process exits once the service is running. The service's own
        // pid is read from the lock file further down.
        process.WaitForExit(30000);
        int pid = 0;
        try
        {
          HttpStatusCode status;
          ServerTestHelpers.Get("http://127.0.0.1:" + port + "/", out status, 30);
          Assert.Equal(HttpStatusCode.OK, status);
          pid = int.Parse(File.ReadAllText(lockFile).Trim());

          // SIGUSR1 pauses the service (the server stops serving), SIGUSR2 continues it.
          ServerTestHelpers.Start("kill", "-USR1 " + pid).WaitForExit();
          // Gives the service time to pause before a refused connection is expected.
          System.Threading.Thread.Sleep(2000);
          Assert.Throws<WebException>(() => ServerTestHelpers.Get("http://127.0.0.1:" + port + "/", out status));
          ServerTestHelpers.Start("kill", "-USR2 " + pid).WaitForExit();
          ServerTestHelpers.Get("http://127.0.0.1:" + port + "/", out status, 30);
          Assert.Equal(HttpStatusCode.OK, status);
        }
        finally
        {
          // If an assertion failed before the pid was read, the lock file is read here so the
          // service is still killed and does not outlive the test.
          if (pid == 0 && File.Exists(lockFile))
            int.TryParse(File.ReadAllText(lockFile).Trim(), out pid);
          if (pid != 0)
            ServerTestHelpers.Kill(Process.GetProcessById(pid));
        }
      }
    }
  }
}
