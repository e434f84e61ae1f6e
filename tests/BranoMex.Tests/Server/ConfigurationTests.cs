using System;
using System.Configuration;
using System.IO;
using System.Linq;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using Xunit;

namespace BranoMex.Tests.Server
{
  /// <summary>
  /// The ServerConfiguration section of app.config, read the way ApplicationServer reads it
  /// (ConfigurationParser, then NetworkServer.SetupServer), and the defaults without it.
  /// </summary>
  [Collection("Network server")]
  public class ConfigurationTests
  {
    private static INetworkServerConfiguration Parse(string sectionXml)
    {
      // A new GUID gives each parse its own file.
      var file = Path.Combine(Path.GetTempPath(), "bmconfig-" + Guid.NewGuid().ToString("N") + ".config");
      File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n" +
        "    <section name=\"ServerConfiguration\" type=\"BranoMex.SDK.Server.ServerConfigurationSection, BranoMex.SDK.Server\" />\n" +
        "  </configSections>\n" + sectionXml + "\n</configuration>\n");
      var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
      var section = (ServerConfigurationSection)config.GetSection("ServerConfiguration");
      // ConfigurationParser is found by name and created with non-public constructors allowed.
      var parserType = typeof(ServerConfigurationSection).Assembly.GetType("BranoMex.SDK.Server.ConfigurationParser");
      var parser = Activator.CreateInstance(parserType, true);
      var result = (INetworkServerConfiguration)parserType.GetMethod("Parse").Invoke(parser, new object[] { section });
      File.Delete(file);
      return result;
    }

    [Fact]
    public void ServerComesUpWithTheConfiguredChannelMessagesAndSessions()
    {
      var configuration = Parse(
        "<ServerConfiguration>\n" +
        "  <ServerChannel type=\"sysHTTP\" port=\"8123\" enableZeroConf=\"false\" sendCORSHeader=\"true\" />\n" +
        "  <ServerMessages><ServerMessage type=\"JSON\" wrapResult=\"true\" /><ServerMessage type=\"Bin\" maxMessageSize=\"1000\" /></ServerMessages>\n" +
        "  <SessionManager type=\"Memory\" timeout=\"42\" />\n" +
        "</ServerConfiguration>");

      var server = new NetworkServer();
      server.SetupServer(configuration);

      var channel = Assert.IsType<HttpSysServerChannel>(server.ServerChannel);
      Assert.Equal(8123, channel.Bindings.Single().Port);
      Assert.True(channel.SendCrossOriginHeader);
      Assert.Equal(8123, server.Port);
      Assert.True(Assert.IsType<JsonMessage>(server.ServerMessages[0]).WrapResult);
      Assert.Equal(1000, Assert.IsType<BinMessage>(server.ServerMessages[1]).MaxMessageSize);
      Assert.Equal(42, Assert.IsType<MemorySessionManager>(server.SessionManager).Timeout);
      Assert.IsType<MemoryMessageQueueManager>(server.MessageQueue);
      Assert.False(server.UseTLS);
    }

    [Fact]
    public void OlympiaWithoutAnIdServesTheEmptyApplicationId()
    {
      // The Olympia session manager has no application id here, so the test expects Guid.Empty.
      var configuration = Parse("<ServerConfiguration>\n  <ServerChannel type=\"Http\" port=\"8123\" />\n" +
        "  <SessionManager type=\"Olympia\" olympiaHost=\"127.0.0.1\" olympiaPort=\"8011\" />\n</ServerConfiguration>");

      var server = new NetworkServer();
      server.SetupServer(configuration);

      Assert.Equal(Guid.Empty, Assert.IsType<OlympiaServerSessionManager>(server.SessionManager).ApplicationId);
    }

    [Fact]
    public void WithoutTheSectionTheServerTakesTheDefaults()
    {
      // ApplicationServer's choice when app.config has no ServerConfiguration section.
      var defaultsType = typeof(ServerConfigurationSection).Assembly.GetType("BranoMex.SDK.Server.DefaultNetworkServerConfiguration");
      // The defaults are one IP HTTP channel on port 8099, one Bin message and a memory session
      // manager with a timeout of 600.
      var configuration = (INetworkServerConfiguration)Activator.CreateInstance(defaultsType, true);

      var server = new NetworkServer();
      server.SetupServer(configuration);

      Assert.Equal(8099, Assert.IsType<IpHttpServerChannel>(server.ServerChannel).Port);
      Assert.IsType<BinMessage>(server.ServerMessages.Single());
      Assert.Equal(600, Assert.IsType<MemorySessionManager>(server.SessionManager).Timeout);
    }
  }
}
