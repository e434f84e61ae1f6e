using System;
using System.Collections.Generic;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.SDK.Server.ClassFactories;

namespace BranoMex.Tests.Channels
{
  // A RODL service with an event sink as the code generator writes them: the sink interface with
  // its client-side invoker and its server-side proxy, the service, and its invoker.

  [EventSink(Name = "ChatEvents", InvokerClass = typeof(ChatEvents_EventSinkInvoker))]
  public interface IChatEvents : IROEventSink
  {
    void OnMessage(string text);
  }

  public class ChatEvents_EventSinkInvoker : EventSinkInvoker
  {
    /// <summary>
    /// The parameter name must match the proxy's write of "text". Every registered handler gets the
    /// same text.
    /// </summary>
    public static void Invoke_OnMessage(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      string text = ___message.ReadUtf8String("text");
      for (int i = 0; i < ___handlers.Count; i++)
        ((IChatEvents)___handlers[i]).OnMessage(text);
    }
  }

  [EventSinkProxy(Name = "ChatEvents", EventSink = typeof(IChatEvents))]
  public class ChatEvents_EventSinkProxy : EventSinkProxy, IChatEvents
  {
    public ChatEvents_EventSinkProxy(IMessage message, IServerEventChannel channel, IEventTargets eventTargets)
      : base(message, channel, eventTargets)
    {
    }

    protected override string __GetInterfaceName()
    {
      // This must equal the EventSink name "ChatEvents", so the client can pair an event with its
      // invoker.
      return "ChatEvents";
    }

    protected override Type __GetEventSinkType()
    {
      return typeof(IChatEvents);
    }

    public virtual void OnMessage(string text)
    {
      // The proxy's one message is re-initialised for each event before it is written and
      // dispatched.
      __Message.InitializeEventMessage(__ServerEventChannel, __GetInterfaceName(), "OnMessage");
      __Message.WriteUtf8String("text", text);
      __Message.FinalizeMessage();
      __ServerEventChannel.DispatchEvent(__Message, __GetEventSinkType(), __EventTargets);
    }
  }

  public interface IChatService : IROService
  {
    void Subscribe();
    void Say(string text);
    void SayTo(Guid recipient, string text);
  }

  [Service(Name = "ChatService", InvokerClass = typeof(ChatService_Invoker))]
  [StandardClassFactory]
  public class ChatService : Service, IChatService
  {
    public void Subscribe()
    {
      Session["subscribed"] = true;
      // This registers the calling session for the chat events; Say then reaches every subscribed
      // session.
      SubscribeClientEventSink(typeof(IChatEvents));
    }

    public void Say(string text)
    {
      GetEventSink<IChatEvents>().OnMessage(text);
    }

    public void SayTo(Guid recipient, string text)
    {
      // Only the listed session ids receive the event.
      GetEventSink<IChatEvents>(new[] { recipient }).OnMessage(text);
    }
  }

  [Invoker]
  public class ChatService_Invoker
  {
    public static void Invoke_Subscribe(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      ((IChatService)__Instance).Subscribe();
      // The library, service and response names must match what the client expects back.
      Respond(__Message, __ServerChannelInfo, "SubscribeResponse", out __oResponseOptions);
    }

    public static void Invoke_Say(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      ((IChatService)__Instance).Say(__Message.ReadUtf8String("text"));
      Respond(__Message, __ServerChannelInfo, "SayResponse", out __oResponseOptions);
    }

    public static void Invoke_SayTo(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var recipient = __Message.ReadGuid("recipient");
      ((IChatService)__Instance).SayTo(recipient, __Message.ReadUtf8String("text"));
      Respond(__Message, __ServerChannelInfo, "SayToResponse", out __oResponseOptions);
    }

    /// <summary>
    /// The responses carry no values, only the answer's name.
    /// </summary>
    private static void Respond(IMessage message, IServerChannelInfo channelInfo, string name, out ResponseOptions options)
    {
      message.InitializeResponseMessage(channelInfo, "ChatLibrary", "ChatService", name);
      message.FinalizeMessage();
      options = ResponseOptions.roDefault;
    }
  }

  /// <summary>A client's handler of the chat events: what arrived, and a signal on each.</summary>
  public class ChatListener : IChatEvents
  {
    public readonly List<string> Received = new List<string>();
    /// <summary>
    /// An AutoResetEvent wakes one wait per Set, and several Sets before a wait count as one, so
    /// check Received for the count.
    /// </summary>
    public readonly System.Threading.AutoResetEvent Arrived = new System.Threading.AutoResetEvent(false);

    public void OnMessage(string text)
    {
      // Events arrive on the channel's threads while the test reads the list, so additions are
      // locked.
      lock (Received)
        Received.Add(text);
      Arrived.Set();
    }
  }
}
