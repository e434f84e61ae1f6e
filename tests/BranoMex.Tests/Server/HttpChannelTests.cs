using System;
using System.Net;
using BranoMex.SDK;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Rodl;
using BranoMex.SDK.Server;
using Xunit;

namespace BranoMex.Tests.Server
{
  /// <summary>
  /// A NetworkServer over HTTP called by 007's client channel and messages, as a client program
  /// calls the server; once on HttpListener (SysHttp) with the HttpWebRequest client, once on the socket
  /// library (Http) with the socket client.
  /// </summary>
  [Collection("Network server")]
  public abstract class HttpChannelTests : IDisposable
  {
    private readonly NetworkServer fServer = new NetworkServer();
    private readonly string fUrl;

    private const string CalcRodl = @"<?xml version=""1.0""?>
<Library Name=""CalcLibrary"" UID=""{5C1A3B3A-0000-4000-8000-000000000001}"">
  <Services>
    <Service Name=""CalcService"" UID=""{5C1A3B3A-0000-4000-8000-000000000002}"">
      <Interfaces><Interface Name=""Default"" UID=""{5C1A3B3A-0000-4000-8000-000000000003}""><Operations>
        <Operation Name=""Sum"" UID=""{5C1A3B3A-0000-4000-8000-000000000004}""><Parameters>
          <Parameter Name=""A"" DataType=""Integer"" Flag=""In""/>
          <Parameter Name=""B"" DataType=""Integer"" Flag=""In""/>
          <Parameter Name=""Result"" DataType=""Integer"" Flag=""Result""/>
        </Parameters></Operation>
      </Operations></Interface></Interfaces>
    </Service>
  </Services>
</Library>";

    /// <summary>
    /// The static constructor runs once, before the first test. It registers the Calc RODL so the
    /// server can serve "/rodl" and RetrieveRodl.
    /// </summary>
    static HttpChannelTests()
    {
      var library = new RodlLibrary();
      library.LoadFromString(CalcRodl);
      RodlResource.RegisterRodlProvider(new SimpleRodlProvider(library));
    }

    /// <summary>
    /// xUnit creates an instance for each test, so every test gets its own server on a free port,
    /// and Dispose stops it.
    /// </summary>
    protected HttpChannelTests(ServerChannelType channelType)
    {
      var port = ServerTestHelpers.FreePort();
      var configuration = new NetworkServerConfiguration();
      configuration.ServerChannel.ChannelType = channelType;
      configuration.ServerChannel.Port = port;
      // Only JSON is configured here, yet ServiceMethodAnswersInBinAndJson expects Bin calls to be
      // answered as well.
      configuration.ServerMessages.Add(new ServerMessageConfiguration(ServerMessageType.JSON, 0, false, SoapMode.Auto));
      fServer.SetupServer(configuration);
      fServer.Start();
      fUrl = "http://127.0.0.1:" + port + "/";
    }

    protected abstract ClientChannel CreateClientChannel(string url);

    public void Dispose()
    {
      fServer.Stop();
    }

    private IMessage Call(IMessage message, string service, int a = 2)
    {
      var channel = CreateClientChannel(fUrl + message.DefaultDispatcherName);
      message.InitializeRequestMessage(channel, "CalcLibrary", service, "Sum");
      message.WriteInt32("A", a);
      message.WriteInt32("B", 3);
      message.FinalizeMessage();
      channel.Dispatch(message);
      return message;
    }

    [Fact]
    public void ServiceMethodAnswersInBinAndJson()
    {
      Assert.Equal(5, Call(new BinMessage(), "CalcService").ReadInt32("Result"));
      Assert.Equal(5, Call(new JsonMessage(), "CalcService").ReadInt32("Result"));
    }

    [Fact]
    public void UnknownServiceComesBackAsServerException()
    {
      var ex = Assert.ThrowsAny<Exception>(() => Call(new BinMessage(), "NoSuchService"));
      // An unknown service comes back as ServerSetupException, with the service name in its
      // message.
      Assert.IsAssignableFrom<ServerSetupException>(ex);
      Assert.Contains("NoSuchService", ex.Message);
    }

    [Fact]
    public void ExceptionOfTheServiceMethodReachesTheClient()
    {
      var ex = Assert.ThrowsAny<Exception>(() => Call(new BinMessage(), "CalcService", -1));
      Assert.Contains("Only positive numbers are summed.", ex.Message);
    }

    [Fact]
    public void ServiceRequiringLoginRefusesCallWithoutSession()
    {
      // SecureCalcService requires a login, and this call has no session.
      Assert.ThrowsAny<SessionNotFoundException>(() => Call(new BinMessage(), "SecureCalcService"));
    }

    [Fact]
    public void ServesInfoPageRodlAndCorsPreflight()
    {
      HttpStatusCode status;
      // The info page lists the service and the "bin" dispatcher.
      var page = ServerTestHelpers.Get(fUrl, out status);
      Assert.Equal(HttpStatusCode.OK, status);
      Assert.Contains("CalcService", page);
      Assert.Contains("bin", page);

      var served = ServerTestHelpers.Get(fUrl + "rodl", out status);
      Assert.True(status == HttpStatusCode.OK, served);

      var channel = CreateClientChannel(fUrl + "bin");
      var rodl = ((IRodlAccess)channel).RetrieveRodl();
      Assert.NotNull(rodl.Services.FindEntity("CalcService"));

      // A path that is neither a dispatcher nor "rodl" gets 404.
      ServerTestHelpers.Get(fUrl + "nothing-here", out status);
      Assert.Equal(HttpStatusCode.NotFound, status);

      // A CORS preflight must be answered with origin "*" and with POST among the allowed methods.
      var preflight = (HttpWebRequest)WebRequest.Create(fUrl + "bin");
      preflight.Method = "OPTIONS";
      preflight.Headers["Origin"] = "http://example.test";
      preflight.Headers["Access-Control-Request-Method"] = "POST";
      using (var response = (HttpWebResponse)preflight.GetResponse())
      {
        Assert.Equal("*", response.Headers["Access-Control-Allow-Origin"]);
        Assert.Contains("POST", response.Headers["Access-Control-Allow-Methods"]);
      }
    }
  }

  [Collection("Network server")]
  public class HttpSysChannelTests : HttpChannelTests
  {
    /// <summary>
    /// HttpListener on the server, the HttpWebRequest client on the client.
    /// </summary>
    public HttpSysChannelTests() : base(ServerChannelType.SysHttp) { }

    protected override ClientChannel CreateClientChannel(string url)
    {
      return new WinInetHttpClientChannel { TargetUrl = url };
    }
  }

  [Collection("Network server")]
  public class IpHttpChannelTests : HttpChannelTests
  {
    /// <summary>
    /// The socket library on both sides.
    /// </summary>
    public IpHttpChannelTests() : base(ServerChannelType.Http) { }

    protected override ClientChannel CreateClientChannel(string url)
    {
      return new IpHttpClientChannel { TargetUrl = url };
    }
  }
}
