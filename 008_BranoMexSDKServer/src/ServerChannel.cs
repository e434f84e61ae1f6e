using System;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Reflection;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Base of every server channel: opens and closes the transport (DoOpen/DoClose), keeps the
  /// message dispatchers, and hands each request message to its service through Dispatch.
  /// </summary>
  [ToolboxBitmap(typeof(ServerChannel), "Glyphs.ServerChannel.bmp")]
  public abstract class ServerChannel : Channel, IServerChannel, IZeroConfServerChannel
  {
    private readonly MessageDispatchers fDispatchers = new MessageDispatchers();
    private bool fActive;

    #region Properties

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public MessageDispatchers Dispatchers
    {
      get { return fDispatchers; }
    }

    [DefaultValue(false)]
    public bool Active
    {
      get { return fActive; }
      set
      {
        if (value)
          Open();
        else
          Close();
      }
    }

    #endregion

    #region Events

    public event EventHandler AfterOpen;
    public event EventHandler BeforeClose;
    public event OnConnectedHandler OnConnected;
    public event OnConnectedHandler OnDisconnected;

    public void TriggerOnConnected(IServerChannelInfo info, Guid clientId)
    {
      var handler = OnConnected;
      if (handler != null)
        handler(this, info, clientId);
    }

    public void TriggerOnDisconnected(IServerChannelInfo info, Guid clientId)
    {
      var handler = OnDisconnected;
      if (handler != null)
        handler(this, info, clientId);
    }

    #endregion

    #region Open and close

    public void Open()
    {
      if (fActive)
        return;
      DoOpen();
      fActive = true;
      var handler = AfterOpen;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }

    public void Close()
    {
      if (!fActive)
        return;
      var handler = BeforeClose;
      if (handler != null)
        handler(this, EventArgs.Empty);
      try
      {
        DoClose();
      }
      finally
      {
        fActive = false;
      }
    }

    protected abstract void DoOpen();
    protected abstract void DoClose();

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        Close();
      base.Dispose(disposing);
    }

    #endregion

    #region IZeroConfServerChannel

    // What a ZeroConf registration announces of this channel. Not every channel type has a Port
    // or TLS settings (NetworkServer sets the port the same way); those announce 0 and off.
    int IZeroConfServerChannel.Port
    {
      get
      {
        var property = GetType().GetProperty("Port", BindingFlags.Instance | BindingFlags.Public);
        return property == null ? 0 : Convert.ToInt32(property.GetValue(this, null));
      }
    }

    string IZeroConfServerChannel.ChannelType
    {
      get { return GetType().Name; }
    }

    bool IZeroConfServerChannel.IsTlsEnabled
    {
      get
      {
        var secure = this as ISecureConnectionChannel;
        return secure != null && secure.SslOptions != null && secure.SslOptions.Enabled;
      }
    }

    System.Collections.Generic.IEnumerable<string> IZeroConfServerChannel.Messages
    {
      get
      {
        foreach (MessageDispatcher dispatcher in fDispatchers)
          yield return dispatcher.Name;
      }
    }

    System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> IZeroConfServerChannel.CustomParameters
    {
      get { return null; }
    }

    #endregion

    /// <summary>
    /// Answers an EventReceiver's poll: up to MaxMessageCount of the events queued for the
    /// message's client, each as a Binary "Message_n", with the count and how many are left.
    /// </summary>
    private static ResponseOptions ProcessPoll(IMessage message, IServerChannelInfo channelInfo)
    {
      var maxCount = message.ReadInt32("MaxMessageCount");
      var events = new System.Collections.Generic.List<BranoMex.SDK.Types.Binary>();
      var left = 0;
      var manager = Engine.MessageQueueManager;
      var queue = manager != null ? manager.FindMessageQueue(message.ClientID) : null;
      if (queue != null)
      {
        queue.Lock();
        try
        {
          while (events.Count < maxCount && queue.Count > 0)
            events.Add(new BranoMex.SDK.Types.Binary(StreamHelpers.StreamToBuffer(queue.PopMessage())));
          left = queue.Count;
        }
        finally
        {
          queue.Unlock();
        }
      }
      message.InitializeMessageEx(channelInfo, MessageType.PollResponse);
      message.WriteInt32("MessageCount", events.Count);
      message.WriteInt32("MessagesLeft", left);
      for (var i = 0; i < events.Count; i++)
        message.Write("Message_" + i, events[i], typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Default);
      message.FinalizeMessage();
      return ResponseOptions.roDefault;
    }

    /// <summary>
    /// Answers a request of a channel without paths (TCP, super TCP, named pipe, local): it is read
    /// with the message of the first enabled dispatcher that knows its format (else the first
    /// enabled one), and a request of just "RODL" gets the RODL. A client id other than empty is
    /// the session of the call. Returns the reply, or null when the service sends none.
    /// </summary>
    protected Stream DispatchStream(Stream request, IServerChannelInfo channelInfo, Guid clientId)
    {
      var body = StreamHelpers.StreamToSeekableStream(request);
      body.Position = 0;
      var head = new byte[Math.Min(100, (int)body.Length)];
      body.Read(head, 0, head.Length);
      body.Position = 0;
      var text = System.Text.Encoding.UTF8.GetString(head);
      if (text == "RODL")
        return RodlResource.GetSystemRodl();

      MessageDispatcher dispatcher = null;
      foreach (var item in Dispatchers)
      {
        if (!item.Enabled || item.Message == null)
          continue;
        if (dispatcher == null)
          dispatcher = item;
        if (item.Message.Validate(text))
        {
          dispatcher = item;
          break;
        }
      }
      if (dispatcher == null)
        throw new ServerSetupException("No message dispatcher is enabled on this channel.");

      if (HasAfterReceiveStream)
        TriggerAfterReceiveStream(ref body);
      var message = dispatcher.Message.Clone();
      message.InitializeRead(channelInfo);
      if (!ReadRequest(message, body, channelInfo))
        return message.GetStream();
      if (clientId != Guid.Empty)
        message.ClientID = clientId;
      if (Dispatch(message, channelInfo) == ResponseOptions.roNoResponse)
        return null;
      var reply = message.GetStream();
      if (HasBeforeSendStream)
        TriggerBeforeSendStream(ref reply);
      reply.Position = 0;
      return reply;
    }

    /// <summary>
    /// Reads the request into the message. A request the message can't take (too large,
    /// malformed) leaves the message answering with the reason, and false is returned.
    /// </summary>
    protected static bool ReadRequest(IMessage message, Stream body, IServerChannelInfo channelInfo)
    {
      try
      {
        message.ReadFromStream(body);
        return true;
      }
      catch (Exception ex)
      {
        message.InitializeExceptionMessage(channelInfo, message.InterfaceName, message.MessageName, ex);
        return false;
      }
    }

    /// <summary>
    /// Calls the service method the request message names and leaves the reply in the same
    /// message: the result written by the invoker, or the exception (unknown service or method,
    /// missing session, or what the method threw) for the client to raise.
    /// </summary>
    public ResponseOptions Dispatch(IMessage message, IServerChannelInfo channelInfo)
    {
      if (message.MessageType == MessageType.Poll)
        return ProcessPoll(message, channelInfo);
      var responseOptions = ResponseOptions.roDefault;
      var serviceName = message.InterfaceName;
      var methodName = message.MessageName;
      // A request that names no session (JSON without SessionIdAsId, POST, SOAP or XML-RPC without
      // a client ID) gets a session of its own, not the one of every other such caller.
      if (message.ClientID == Guid.Empty)
        message.ClientID = Guid.NewGuid();
      var clientId = message.ClientID;
      ServiceInfo service = null;
      IROService instance = null;
      try
      {
        service = Engine.ServiceManager.FindService(serviceName);
        if (service == null)
          throw new ServerSetupException(String.Format("Unknown service '{0}'.", serviceName));
        var invoker = service.GetMethodInvoker(methodName);
        if (invoker == null)
          throw new ServiceUnknownMethodException(String.Format("Unknown method '{0}' of service '{1}'.", methodName, serviceName));

        instance = service.ClassFactory.AcquireInstance(clientId);
        var activatable = instance as IActivatableService;
        if (activatable != null)
          activatable.Activate(clientId, TypeHelpers.IsAttributeDefined(service.ServiceType, typeof(ServiceRequiresLoginAttribute)), null);
        try
        {
          var channelAware = instance as IChannelAwareService;
          if (channelAware != null)
            channelAware.OnServiceActivated(channelInfo);
          var messageAware = instance as IMessageAwareService;
          if (messageAware != null)
            messageAware.OnServiceActivated(message);

          invoker(instance, message, channelInfo, out responseOptions);
        }
        finally
        {
          if (activatable != null && activatable.IsActive)
            activatable.Deactivate(clientId);
        }
      }
      catch (Exception ex)
      {
        var exception = (ex is TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
        var serviceEvents = instance as IServiceEvents;
        if (serviceEvents != null)
          serviceEvents.OnServiceMethodException(serviceName, methodName, exception);
        message.InitializeExceptionMessage(channelInfo, serviceName, methodName, exception);
        responseOptions = ResponseOptions.roDefault;
      }
      finally
      {
        if (instance != null)
          service.ClassFactory.ReleaseInstance(clientId, instance);
      }
      return responseOptions;
    }
  }
}
