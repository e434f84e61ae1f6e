using System;
using System.Threading;
using BranoMex.SDK;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Server;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.Channels
{
  /// <summary>
  /// A request over the configured maximum size is refused with the product's exception; a
  /// dropped super TCP client is noticed, its events wait in its queue, and the queue goes when its
  /// session ends.
  /// </summary>
  [Collection("Network server")]
  public class LimitTests : IDisposable
  {
    private readonly NetworkServer fServer = new NetworkServer();
    private readonly int fPort = ServerTestHelpers.FreePort();

    private void Start(ServerChannelType channelType, int maxMessageSize)
    {
      var configuration = new NetworkServerConfiguration();
      configuration.ServerChannel.ChannelType = channelType;
      configuration.ServerChannel.Port = fPort;
      // Clearing first makes the Bin message added below the only message type configured, so its
      // size limit is the one applied.
      configuration.ServerMessages.Clear();
      configuration.ServerMessages.Add(new ServerMessageConfiguration(ServerMessageType.Bin, maxMessageSize, false, SoapMode.Auto));
      // SetupServer is not followed by Start here, so a test can adjust the created channel before
      // the server starts.
      fServer.SetupServer(configuration);
    }

    public void Dispose()
    {
      fServer.Stop();
    }

    private static void Say(ClientChannel channel, Guid clientId, string method, string text)
    {
      var message = new BinMessage { ClientID = clientId };
      message.InitializeRequestMessage(channel, "ChatLibrary", "ChatService", method);
      if (text != null)
        message.WriteUtf8String("text", text);
      message.FinalizeMessage();
      channel.Dispatch(message);
    }

    private static string LongText()
    {
      // Guids, so that compressing the message does not bring it under the limit.
      var text = new System.Text.StringBuilder();
      // Each Guid adds 36 characters, so this stops at 556 Guids, 20016 characters, which is far
      // over the 1000 byte limit.
      while (text.Length < 20000)
        text.Append(Guid.NewGuid());
      return text.ToString();
    }

    [Theory]
    [InlineData(ServerChannelType.Tcp)]
    [InlineData(ServerChannelType.Http)]
    public void RequestOverTheMaximumSizeIsRefused(ServerChannelType channelType)
    {
      Start(channelType, 1000);
      fServer.Start();
      using (var channel = channelType == ServerChannelType.Tcp ? (ClientChannel)new IpTcpClientChannel { Hostname = "127.0.0.1", Port = fPort }
        : new IpHttpClientChannel { TargetUrl = "http://127.0.0.1:" + fPort + "/bin" })
      {
        // A short request succeeds first, so the refusal below can only come from the size.
        Say(channel, Guid.NewGuid(), "Say", "short");
        var ex = Assert.ThrowsAny<Exception>(() => Say(channel, Guid.NewGuid(), "Say", LongText()));
        // The refusal names the configured limit, 1000 bytes.
        Assert.Contains("exceeds the maximum of 1000 bytes", ex.Message);
      }
    }

    [Fact]
    public void SuperTcpPackageOverTheChannelMaximumIsRefused()
    {
      // The message limit passed here is 0; the size checked in this test is the channel's
      // MaxPackageSize set below.
      Start(ServerChannelType.SuperTcp, 0);
      ((SuperTcpServerChannel)fServer.ServerChannel).MaxPackageSize = 1000;
      fServer.Start();
      using (var channel = new IpSuperTcpClientChannel { Hostname = "127.0.0.1", Port = fPort })
      {
        Say(channel, Guid.NewGuid(), "Say", "short");
        Assert.Throws<SuperChannelTooLargeException>(() => Say(channel, Guid.NewGuid(), "Say", LongText()));
      }
    }

    [Fact]
    public void DroppedSuperTcpClientIsNoticedAndItsQueueReleasedWithItsSession()
    {
      Start(ServerChannelType.SuperTcp, 0);
      fServer.Start();
      var disconnected = new ManualResetEvent(false);
      var gone = Guid.Empty;
      // The handler records which client went away, so the test can check it was the dropped one.
      fServer.ServerChannel.OnDisconnected += (sender, info, clientId) => { gone = clientId; disconnected.Set(); };

      var id = Guid.NewGuid();
      var other = Guid.NewGuid();
      var dropped = new IpSuperTcpClientChannel { Hostname = "127.0.0.1", Port = fPort, ClientID = id };
      Say(dropped, id, "Subscribe", null);
      // The server-side session for id is fetched here; its lifetime later decides when the queue
      // goes.
      fServer.SessionManager.GetSession(id);
      dropped.Dispose();
      Assert.True(disconnected.WaitOne(10000), "the drop went unnoticed");
      Assert.Equal(id, gone);

      // The event for the dropped client waits in its queue instead of being pushed.
      using (var channel = new IpSuperTcpClientChannel { Hostname = "127.0.0.1", Port = fPort, ClientID = other })
        Say(channel, other, "Say", "while away");
      // The dropped client subscribed, so the "while away" event is kept here as its single entry.
      var queue = fServer.MessageQueue.FindMessageQueue(id);
      Assert.NotNull(queue);
      Assert.Equal(1, queue.Count);

      // Ending the session must take the queue with it.
      fServer.SessionManager.DestroySession(id);
      Assert.Null(fServer.MessageQueue.FindMessageQueue(id));
    }
  }
}
