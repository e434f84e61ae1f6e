using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.Channels
{
  /// <summary>
  /// The same service call (the Server tests' CalcService) answered over each channel a
  /// NetworkServer is configured for, called by the matching 007 client channel.
  /// </summary>
  [Collection("Network server")]
  public abstract class ChannelCallTests : IDisposable
  {
    protected readonly NetworkServer Server = new NetworkServer();
    protected readonly int Port = ServerTestHelpers.FreePort();
    protected readonly string PipePath = "bmtest-" + Guid.NewGuid().ToString("N");

    protected ChannelCallTests(ServerChannelType channelType)
    {
      var configuration = new NetworkServerConfiguration();
      configuration.ServerChannel.ChannelType = channelType;
      configuration.ServerChannel.Port = Port;
      configuration.ServerChannel.NamedPipePath = PipePath;
      Server.SetupServer(configuration);
      Server.Start();
    }

    protected abstract ClientChannel CreateClientChannel();

    public void Dispose()
    {
      Server.Stop();
    }

    internal static int Sum(ClientChannel channel, int a)
    {
      var message = new BinMessage();
      message.InitializeRequestMessage(channel, "CalcLibrary", "CalcService", "Sum");
      message.WriteInt32("A", a);
      message.WriteInt32("B", 3);
      message.FinalizeMessage();
      channel.Dispatch(message);
      return message.ReadInt32("Result");
    }

    [Fact]
    public void ServiceCallIsAnsweredAndItsExceptionReturns()
    {
      var channel = CreateClientChannel();
      try
      {
        Assert.Equal(5, Sum(channel, 2));
        Assert.Equal(7, Sum(channel, 4));
        var ex = Assert.ThrowsAny<Exception>(() => Sum(channel, -1));
        Assert.Contains("Only positive numbers are summed.", ex.Message);
      }
      finally
      {
        channel.Dispose();
      }
    }
  }

  [Collection("Network server")]
  public class TcpChannelCallTests : ChannelCallTests
  {
    public TcpChannelCallTests() : base(ServerChannelType.Tcp) { }

    protected override ClientChannel CreateClientChannel()
    {
      return new IpTcpClientChannel { Hostname = "127.0.0.1", Port = Port };
    }
  }

  [Collection("Network server")]
  public class SuperTcpChannelCallTests : ChannelCallTests
  {
    public SuperTcpChannelCallTests() : base(ServerChannelType.SuperTcp) { }

    protected override ClientChannel CreateClientChannel()
    {
      return new IpSuperTcpClientChannel { Hostname = "127.0.0.1", Port = Port };
    }

    /// <summary>The channel's SuperTcpServer, opened on a port of its own, answers the call too.</summary>
    [Fact]
    public void SuperTcpServerOfTheChannelAnswersTheCall()
    {
      var port = ServerTestHelpers.FreePort();
      using (var server = new SuperTcpServer((SuperTcpServerChannel)Server.ServerChannel) { Port = port })
      {
        server.Open();
        var channel = new IpSuperTcpClientChannel { Hostname = "127.0.0.1", Port = port };
        try
        {
          Assert.Equal(5, Sum(channel, 2));
        }
        finally
        {
          channel.Dispose();
        }
      }
    }
  }

  [Collection("Network server")]
  public class SuperHttpChannelCallTests : ChannelCallTests
  {
    public SuperHttpChannelCallTests() : base(ServerChannelType.SuperHttp) { }

    protected override ClientChannel CreateClientChannel()
    {
      return new IpSuperHttpClientChannel { TargetUrl = "http://127.0.0.1:" + Port + "/bin" };
    }
  }

  /// <summary>A plain HTTP client's messages are served by the super HTTP channel too.</summary>
  [Collection("Network server")]
  public class PlainHttpOnSuperHttpChannelCallTests : ChannelCallTests
  {
    public PlainHttpOnSuperHttpChannelCallTests() : base(ServerChannelType.SuperHttp) { }

    protected override ClientChannel CreateClientChannel()
    {
      return new IpHttpClientChannel { TargetUrl = "http://127.0.0.1:" + Port + "/bin" };
    }
  }

  [Collection("Network server")]
  public class WinInetSuperHttpChannelCallTests : ChannelCallTests
  {
    public WinInetSuperHttpChannelCallTests() : base(ServerChannelType.SuperHttp) { }

    protected override ClientChannel CreateClientChannel()
    {
      return new WinInetSuperHttpClientChannel { TargetUrl = "http://127.0.0.1:" + Port + "/bin" };
    }
  }

  [Collection("Network server")]
  public class HttpSysSuperHttpChannelCallTests : ChannelCallTests
  {
    public HttpSysSuperHttpChannelCallTests() : base(ServerChannelType.SysSuperHttp) { }

    protected override ClientChannel CreateClientChannel()
    {
      return new IpSuperHttpClientChannel { TargetUrl = "http://127.0.0.1:" + Port + "/bin" };
    }
  }

  [Collection("Network server")]
  public class NamedPipeChannelCallTests : ChannelCallTests
  {
    public NamedPipeChannelCallTests() : base(ServerChannelType.NamedPipe) { }

    protected override ClientChannel CreateClientChannel()
    {
      return new NamedPipeClientChannel { Path = PipePath };
    }
  }

  [Collection("Network server")]
  public class LocalChannelCallTests
  {
    [Fact]
    public void ServiceCallIsAnsweredInProcess()
    {
      // A LocalClientChannel with no server makes its own LocalServerChannel.
      Assert.Equal(5, ChannelCallTests.Sum(new LocalClientChannel(), 2));
      using (var server = new LocalServerChannel())
        Assert.Equal(6, ChannelCallTests.Sum(new LocalClientChannel { Server = server }, 3));
    }
  }
}
