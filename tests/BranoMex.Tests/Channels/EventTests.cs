using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.Tests.Server;
using Xunit;

namespace BranoMex.Tests.Channels
{
  /// <summary>
  /// A service raises an event to the clients subscribed to it: pushed over super TCP and super
  /// HTTP, fetched by EventReceiver polling over plain TCP; an event for recipients reaches only
  /// them.
  /// </summary>
  [Collection("Network server")]
  public class EventTests : IDisposable
  {
    private readonly NetworkServer fServer = new NetworkServer();
    private readonly int fPort = ServerTestHelpers.FreePort();

    private void Start(ServerChannelType channelType)
    {
      var configuration = new NetworkServerConfiguration();
      configuration.ServerChannel.ChannelType = channelType;
      configuration.ServerChannel.Port = fPort;
      fServer.SetupServer(configuration);
      fServer.Start();
    }

    public void Dispose()
    {
      // Receivers are disposed first, while the server can still answer them.
      foreach (var receiver in fReceivers)
        receiver.Dispose();
      fServer.Stop();
    }

    /// <summary>
    /// Only "SayTo" writes a recipient, and it writes it before the text. For every other method
    /// the recipient argument is ignored.
    /// </summary>
    private static void Call(ClientChannel channel, Guid clientId, string method, string text = null, Guid recipient = default(Guid))
    {
      var message = new BinMessage { ClientID = clientId };
      message.InitializeRequestMessage(channel, "ChatLibrary", "ChatService", method);
      if (method == "SayTo")
        message.WriteGuid("recipient", recipient);
      if (text != null)
        message.WriteUtf8String("text", text);
      message.FinalizeMessage();
      channel.Dispatch(message);
    }

    private readonly System.Collections.Generic.List<EventReceiver> fReceivers = new System.Collections.Generic.List<EventReceiver>();

    private ChatListener Listen(ClientChannel channel, Guid clientId)
    {
      var listener = new ChatListener();
      // The short poll interval lets the plain TCP test fetch its event well inside the 15 second
      // wait in AssertReceived.
      var receiver = new EventReceiver { Channel = channel, Message = new BinMessage { ClientID = clientId }, MinimumPollInterval = 100 };
      // Receivers are kept so that Dispose can release them before the server stops.
      fReceivers.Add(receiver);
      // The handler is registered before Subscribe is called, so an event raised right after
      // subscribing already has somewhere to go.
      receiver.RegisterEventHandler(listener, typeof(IChatEvents));
      Call(channel, clientId, "Subscribe");
      return listener;
    }

    private static void AssertReceived(ChatListener listener, string text)
    {
      // Received is read under its lock because it is filled from the thread that delivers events.
      Assert.True(listener.Arrived.WaitOne(15000), "no event arrived");
      lock (listener.Received)
        Assert.Contains(text, listener.Received);
    }

    [Fact]
    public void EventsArriveThroughSuperTcpPushOnlyAtTheirRecipients()
    {
      Start(ServerChannelType.SuperTcp);
      var idA = Guid.NewGuid();
      var idB = Guid.NewGuid();
      var a = new IpSuperTcpClientChannel { Hostname = "127.0.0.1", Port = fPort, ClientID = idA };
      var b = new IpSuperTcpClientChannel { Hostname = "127.0.0.1", Port = fPort, ClientID = idB };
      try
      {
        var listenerA = Listen(a, idA);
        var listenerB = Listen(b, idB);

        Call(a, idA, "Say", "to all");
        AssertReceived(listenerA, "to all");
        AssertReceived(listenerB, "to all");

        Call(a, idA, "SayTo", "only b", idB);
        AssertReceived(listenerB, "only b");
        // The absence of an event can only be awaited for a bounded time. A must see nothing
        // further within one second.
        Assert.False(listenerA.Arrived.WaitOne(1000));
        lock (listenerA.Received)
          Assert.DoesNotContain("only b", listenerA.Received);
      }
      finally
      {
        a.Dispose();
        b.Dispose();
      }
    }

    [Fact]
    public void EventArrivesThroughSuperHttpPush()
    {
      Start(ServerChannelType.SuperHttp);
      var id = Guid.NewGuid();
      var channel = new IpSuperHttpClientChannel { TargetUrl = "http://127.0.0.1:" + fPort + "/bin", ClientID = id };
      try
      {
        var listener = Listen(channel, id);
        Call(channel, id, "Say", "over http");
        AssertReceived(listener, "over http");
      }
      finally
      {
        channel.Dispose();
      }
    }

    [Fact]
    public void EventArrivesThroughEventReceiverPolling()
    {
      Start(ServerChannelType.Tcp);
      var id = Guid.NewGuid();
      // The plain TCP channel carries no ClientID, so the id reaches the server only inside the
      // messages.
      var channel = new IpTcpClientChannel { Hostname = "127.0.0.1", Port = fPort };
      try
      {
        var listener = Listen(channel, id);
        Call(channel, id, "Say", "polled");
        AssertReceived(listener, "polled");
      }
      finally
      {
        channel.Dispose();
      }
    }
  }
}
