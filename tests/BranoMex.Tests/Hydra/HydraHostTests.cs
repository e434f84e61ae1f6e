using System;
using System.IO;
using Xunit;

namespace BranoMex.Tests.Hydra
{
  public class HydraHostTests
  {
    [Fact]
    public void ExampleHostDescribesCreatesAndReportsThePluginsOfAnAssembly()
    {
      // The report goes to the console, so Console.Out is captured and restored in finally, so
      // that later output is not lost.
      TextWriter console = Console.Out;
      var output = new StringWriter();
      Console.SetOut(output);
      try
      {
        HydraHost.Program.Main(new string[0]);
      }
      finally
      {
        Console.SetOut(console);
      }
      string report = output.ToString();
      Assert.Contains("HydraHost: 3 plug-in type(s)", report);
      Assert.Contains("plug-in \"Greeter\" (type HydraHost.GreeterPlugin), user data \"sample\", type check ok", report);
      Assert.Contains("interfaces: IGreeting", report);
      // The instance number varies between runs, so only its form is checked.
      Assert.Matches(@"created: GreeterPlugin #\d+, host HydraHost.Program", report);
      Assert.Contains("plug-in \"UnnamedPlugin\"", report);
      Assert.Contains("refused: LicenseException", report);
    }
  }
}
