using System;
using System.IO;
using BranoMex.SDK;
using BranoMex.SDK.Exceptions;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.Channels
{
  /// <summary>
  /// The start exe run with each channel type in its app.config, and a client in this process
  /// whose call reaches the program's login service over that channel and comes back answered;
  /// a service the program does not host comes back as the server's exception saying so.
  /// </summary>
  public class ProgramChannelTests
  {
    private static string Config(string channelType, int port, string pipe)
    {
      // Both the port and the pipe path go into every config, so one template serves all five
      // channel types.
      return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n" +
        "    <section name=\"ServerConfiguration\" type=\"BranoMex.SDK.Server.ServerConfigurationSection, BranoMex.SDK.Server\" />\n" +
        "  </configSections>\n  <ServerConfiguration>\n" +
        "    <ServerChannel type=\"" + channelType + "\" port=\"" + port + "\" namedPipePath=\"" + pipe + "\" />\n" +
        "    <ServerMessages>\n      <ServerMessage type=\"Bin\" />\n    </ServerMessages>\n" +
        "    <SessionManager type=\"Memory\" />\n  </ServerConfiguration>\n</configuration>\n";
    }

    [Theory]
    [InlineData("Tcp")]
    [InlineData("SuperTcp")]
    [InlineData("SuperHttp")]
    [InlineData("SysSuperHttp")]
    [InlineData("NamedPipe")]
    public void ProgramAnswersACallOverTheConfiguredChannel(string channelType)
    {
      var port = ServerTestHelpers.FreePort();
      // A Guid in "N" form gives each run its own pipe name, so runs do not collide on one pipe.
      var pipe = "bmprogram-" + Guid.NewGuid().ToString("N");
      var exe = ServerTestHelpers.CopyProgram(Config(channelType, port, pipe));
      try
      {
        using (var process = ServerTestHelpers.Start("mono", "\"" + exe + "\" /cli", true))
        {
          try
          {
            // The first output line saying "running" is the readiness signal; connecting earlier
            // could find nothing listening.
            Assert.Contains("running", process.StandardOutput.ReadLine());
            ClientChannel channel;
            switch (channelType)
            {
              case "Tcp": channel = new IpTcpClientChannel { Hostname = "127.0.0.1", Port = port }; break;
              case "SuperTcp": channel = new IpSuperTcpClientChannel { Hostname = "127.0.0.1", Port = port }; break;
              case "SuperHttp":
              // Both HTTP server variants are reached by the same super HTTP client at the /bin
              // path.
              case "SysSuperHttp": channel = new IpSuperHttpClientChannel { TargetUrl = "http://127.0.0.1:" + port + "/bin" }; break;
              // The only remaining case is NamedPipe.
              default: channel = new NamedPipeClientChannel { Path = pipe }; break;
            }
            using (channel)
            {
              var login = new BranoMex.DataAbstract.Server.MultiDbLoginServiceV5_Proxy(new BinMessage(), channel, "SampleLoginService");
              Assert.Equal(new[] { "PostgreSQL", "MariaDB" }, login.GetConnectionNames());
              // The program does not host CalcService, so the call comes back as the server's
              // setup exception.
              var ex = Assert.ThrowsAny<Exception>(() => ChannelCallTests.Sum(channel, 2));
              Assert.IsAssignableFrom<ServerSetupException>(ex);
              Assert.Contains("Unknown service 'CalcService'", ex.Message);
            }
          }
          finally
          {
            // The process is killed before its folder is deleted, because the copied exe lives
            // there.
            ServerTestHelpers.Kill(process);
          }
        }
      }
      finally
      {
        Directory.Delete(Path.GetDirectoryName(exe), true);
      }
    }
  }
}
