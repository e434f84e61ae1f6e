using System;
using System.Reflection;
using BranoMex.SDK.Server;

[assembly: AssemblyTitle("BranoMex.Server")]
[assembly: AssemblyDescription("Back end application server")]
[assembly: AssemblyVersion("1.0.0.0")]

namespace BranoMex.Server
{
  /// <summary>
  /// The program's start: everything is done by ApplicationServer. Service classes the server
  /// hosts (for example Data Abstract services with their schema) live beside this file.
  /// </summary>
  [BranoMex.SDK.ZeroConf.ZeroConfServiceType("_bmserver._tcp")] // what the server announces with enableZeroConf on
  public static partial class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      var server = new ApplicationServer("BranoMex.Server");
      SetupDataAbstract(server);
      return server.Run(args);
    }

    /// <summary>
    /// Data Abstract's part of the start (SampleStart.cs).
    /// </summary>
    static partial void SetupDataAbstract(ApplicationServer server);
  }
}
