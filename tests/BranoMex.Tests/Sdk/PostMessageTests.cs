using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.Sdk
{
  [Collection("Network server")]
  public class PostMessageTests
  {
    [Fact]
    public void PostMessageCarriesEveryScalarArrayStructAndBinary()
    {
      var sent = new PostMessage();
      MessageRoundTripTests.WriteAll(sent);
      MessageRoundTripTests.ReadAll(MessageRoundTripTests.RoundTrip(sent));
    }

    [Fact]
    public void PostExceptionMessageIsRaisedAsItsExceptionType()
    {
      var sent = new PostMessage();
      sent.InitializeExceptionMessage(null, "OrderService", "Place", new OrderNotFoundException("no order 7", false));
      var ex = Assert.Throws<OrderNotFoundException>(() => MessageRoundTripTests.RoundTrip(sent));
      Assert.EndsWith("no order 7", ex.Message);
      Assert.True(ex.FromServer);
    }

    [Fact]
    public void NetworkServerAnswersPostMessagesAndSendsTheServiceException()
    {
      var port = ServerTestHelpers.FreePort();
      var configuration = new NetworkServerConfiguration();
      configuration.ServerChannel.ChannelType = ServerChannelType.Http;
      configuration.ServerChannel.Port = port;
      configuration.ServerMessages.Add(new ServerMessageConfiguration(ServerMessageType.POST, 0, false, SoapMode.Auto));
      var server = new NetworkServer();
      server.SetupServer(configuration);
      server.Start();
      try
      {
        Func<int, IMessage> sum = a =>
        {
          var message = new PostMessage();
          var channel = new IpHttpClientChannel { TargetUrl = "http://127.0.0.1:" + port + "/post" };
          message.InitializeRequestMessage(channel, "CalcLibrary", "CalcService", "Sum");
          message.WriteInt32("A", a);
          message.WriteInt32("B", 3);
          message.FinalizeMessage();
          channel.Dispatch(message);
          return message;
        };
        Assert.Equal(5, sum(2).ReadInt32("Result"));
        var ex = Assert.ThrowsAny<Exception>(() => sum(-1));
        Assert.Contains("Only positive numbers are summed.", ex.Message);
      }
      finally
      {
        server.Stop();
      }
    }
  }
}
