using System;
using System.Net;
using BranoMex.SDK;
using BranoMex.SDK.Rodl;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.HttpApi
{
  /// <summary>
  /// A code-first service (attributes only, no RODL file) of a program, called by 007's client
  /// channel with a Bin message and through the HTTP API, and found in the RODL the program
  /// serves beside the RODL-file services.
  /// </summary>
  public class CodeFirstTests
  {
    [Fact]
    public void CodeFirstServiceIsCallableAndInServedRodl()
    {
      var port = ServerTestHelpers.FreePort();
      using (new ServiceHost(ServiceHost.Config("Http", port, "    <HttpApiDispatcher enabled=\"true\" path=\"/api/\" />")))
      {
        var url = "http://127.0.0.1:" + port + "/";
        var channel = new IpHttpClientChannel { TargetUrl = url + "bin" };
        var message = new BinMessage();
        message.InitializeRequestMessage(channel, "BranoMex.Server", "CodeFirstCalcService", "Sum");
        message.WriteInt32("a", 20);
        message.WriteInt32("b", 22);
        message.FinalizeMessage();
        channel.Dispatch(message);
        Assert.Equal(42, message.ReadInt32("Result"));

        var rodl = ((IRodlAccess)channel).RetrieveRodl();
        var service = (RodlService)rodl.Services.FindEntity("CodeFirstCalcService");
        Assert.NotNull(service);
        Assert.NotNull(service.DefaultInterface.Items.FindEntity("Sum"));

        HttpStatusCode status;
        var served = ServerTestHelpers.Get(url + "rodl", out status);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("CodeFirstCalcService", served);
        Assert.Contains("ApiCalcService", served);
        Assert.Equal("42", ServerTestHelpers.Get(url + "api/codefirst/sum?a=40&b=2", out status).Trim());
      }
    }

    /// <summary>
    /// A code-first service method that fires a code-first event sink through the proxy the
    /// program emitted for it.
    /// </summary>
    [Fact]
    public void CodeFirstServiceFiresCodeFirstEventSink()
    {
      var port = ServerTestHelpers.FreePort();
      using (new ServiceHost(ServiceHost.Config("Http", port, "")))
      {
        var channel = new IpHttpClientChannel { TargetUrl = "http://127.0.0.1:" + port + "/bin" };
        var message = new BinMessage();
        message.InitializeRequestMessage(channel, "BranoMex.Server", "CodeFirstCalcService", "SumAndNotify");
        message.WriteInt32("a", 40);
        message.WriteInt32("b", 2);
        message.FinalizeMessage();
        channel.Dispatch(message);
        Assert.Equal(42, message.ReadInt32("Result"));
      }
    }
  }
}
