using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.Sdk
{
  /// <summary>
  /// This collection keeps these tests from running in parallel with the other server tests that
  /// share it.
  /// </summary>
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
      // The POST server message is configured with 0, false and SoapMode.Auto.
      MessageRoundTripTests.ServerAnswersSumAndSendsTheServiceException(
        new ServerMessageConfiguration(ServerMessageType.POST, 0, false, SoapMode.Auto), () => new PostMessage());
    }
  }
}
