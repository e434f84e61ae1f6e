using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.Sdk
{
  [Collection("Network server")]
  public class SoapMessageTests
  {
    [Fact]
    public void SoapMessageCarriesEveryValueAndTheClientIdInBothModes()
    {
      foreach (var mode in new[] { SoapMode.Auto, SoapMode.DocumentLiteral })
      {
        var sent = new SoapMessage { SoapMode = mode, ClientID = Guid.NewGuid() };
        MessageRoundTripTests.WriteAll(sent);
        var received = MessageRoundTripTests.RoundTrip(sent);
        MessageRoundTripTests.ReadAll(received);
        Assert.Equal(MessageType.Request, received.MessageType);
        Assert.Equal(sent.ClientID, received.ClientID);
      }
    }

    [Fact]
    public void SoapFaultIsRaisedAsItsExceptionType()
    {
      var sent = new SoapMessage();
      sent.InitializeExceptionMessage(null, "OrderService", "Place", new OrderNotFoundException("no order 7", false));
      var ex = Assert.Throws<OrderNotFoundException>(() => MessageRoundTripTests.RoundTrip(sent));
      Assert.EndsWith("no order 7", ex.Message);
      Assert.True(ex.FromServer);
    }

    [Fact]
    public void ServerConfiguredForSoapAnswersTheClientAndSendsTheServiceException()
    {
      var port = ServerTestHelpers.FreePort();
      var configuration = new NetworkServerConfiguration();
      configuration.ServerChannel.ChannelType = ServerChannelType.Http;
      configuration.ServerChannel.Port = port;
      // The server answers document/literal, the client calls in the RPC layout (Auto).
      configuration.ServerMessages.Add(new ServerMessageConfiguration(ServerMessageType.SOAP, 0, false, SoapMode.DocumentLiteral));
      var server = new NetworkServer();
      server.SetupServer(configuration);
      server.Start();
      try
      {
        Func<int, IMessage> sum = a =>
        {
          var message = new SoapMessage();
          var channel = new IpHttpClientChannel { TargetUrl = "http://127.0.0.1:" + port + "/" + message.DefaultDispatcherName };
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
