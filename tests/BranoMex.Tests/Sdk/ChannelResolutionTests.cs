using System;
using BranoMex.SDK;
using Xunit;

namespace BranoMex.Tests.Sdk
{
  public class ChannelResolutionTests
  {
    [Theory]
    [InlineData("http://127.0.0.1:8099/bin", typeof(IpHttpClientChannel), typeof(BinMessage))]
    [InlineData("https://127.0.0.1:8099/json", typeof(IpHttpClientChannel), typeof(JsonMessage))]
    [InlineData("tcp://127.0.0.1:8090/bin", typeof(IpTcpClientChannel), typeof(BinMessage))]
    [InlineData("supertcp://127.0.0.1:8095/bson", typeof(IpSuperTcpClientChannel), typeof(BsonMessage))]
    [InlineData("superhttp://127.0.0.1:8099/json", typeof(IpSuperHttpClientChannel), typeof(JsonMessage))]
    [InlineData("namedpipe://./pipe/bin", typeof(NamedPipeClientChannel), typeof(BinMessage))]
    public void UrlPicksChannelAndMessage(string url, Type channelType, Type messageType)
    {
      // The scheme selects the channel, even https, and the last path segment selects the message
      // format.
      var channel = ClientChannel.ChannelMatchingTargetUri(url);
      Assert.IsType(channelType, channel);
      Assert.Equal(new Uri(url), channel.TargetUri);
      Assert.IsType(messageType, Message.MessageMatchingTargetUri(url));
    }

    [Fact]
    public void TcpUrlWithoutPortUsesTheDefaultPort()
    {
      // A tcp URL without a port falls back to 8090.
      Assert.Equal(8090, new IpTcpClientChannel { TargetUri = new Uri("tcp://127.0.0.1/bin") }.Port);
    }

    [Fact]
    public void UnknownProtocolAndPathAreRefused()
    {
      // An unknown scheme or format fails instead of falling back to a default.
      Assert.ThrowsAny<Exception>(() => ClientChannel.ChannelMatchingTargetUri("gopher://127.0.0.1/bin"));
      Assert.ThrowsAny<Exception>(() => Message.MessageMatchingTargetUri("http://127.0.0.1/nosuchformat"));
    }
  }
}
