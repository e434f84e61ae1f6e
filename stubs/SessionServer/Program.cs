// Stand-in for the Olympia session server and the master session server: a small program on this
// product's own NetworkServer (super TCP channel, Bin messages) that keeps the sessions of several
// application servers in memory and expires them after its timeout. It answers only the calls
// that OlympiaServerSessionManager and MasterServerSessionManager make.
// Usage: SessionServer [port [timeout in seconds]]; Enter (or the end of input) stops it.
using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;

namespace SessionServer
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      var port = args.Length > 0 ? Int32.Parse(args[0]) : 8011;
      if (args.Length > 1)
        SessionStore.Timeout = Int32.Parse(args[1]);

      var configuration = new NetworkServerConfiguration();
      configuration.ServerChannel.ChannelType = ServerChannelType.SuperTcp;
      configuration.ServerChannel.Port = port;
      var server = new NetworkServer();
      server.SetupServer(configuration);
      server.Start();
      Console.WriteLine("Session server is running on port {0}.", port);
      Console.ReadLine();
      server.Stop();
      return 0;
    }
  }
}
