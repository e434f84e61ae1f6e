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
      // Both SOAP modes must carry every value.
      foreach (var mode in new[] { SoapMode.Auto, SoapMode.DocumentLiteral })
      {
        var sent = new SoapMessage { SoapMode = mode, ClientID = Guid.NewGuid() };
        MessageRoundTripTests.WriteAll(sent);
        var received = MessageRoundTripTests.RoundTrip(sent);
        MessageRoundTripTests.ReadAll(received);
        Assert.Equal(MessageType.Request, received.MessageType);
        // The ClientID header must survive the round trip in each mode.
        Assert.Equal(sent.ClientID, received.ClientID);
      }
    }

    [Fact]
    public void SoapFaultIsRaisedAsItsExceptionType()
    {
      var sent = new SoapMessage();
      sent.InitializeExceptionMessage(null, "OrderService", "Place", new OrderNotFoundException("no order 7", false));
      // A SOAP fault is raised on read as the exception type that was sent.
      var ex = Assert.Throws<OrderNotFoundException>(() => MessageRoundTripTests.RoundTrip(sent));
      Assert.EndsWith("no order 7", ex.Message);
      Assert.True(ex.FromServer);
    }

    [Fact]
    public void ServerConfiguredForSoapAnswersTheClientAndSendsTheServiceException()
    {
      // The server answers document/literal, the client calls in the RPC layout (Auto).
      MessageRoundTripTests.ServerAnswersSumAndSendsTheServiceException(
        new ServerMessageConfiguration(ServerMessageType.SOAP, 0, false, SoapMode.DocumentLiteral), () => new SoapMessage());
    }
  }
}
