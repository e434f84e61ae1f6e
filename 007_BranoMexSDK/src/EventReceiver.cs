/*
 * Delivers server-side events to registered handler objects, either by handing itself to a channel
 * that implements IActiveEventChannel or by polling the channel on a timer. Handlers are grouped
 * per event-sink interface into EventSinkInfo records held in two dictionaries, one keyed by
 * interface type for registration and one by wire name for incoming messages. Registering a
 * handler starts delivery, and removing the last handler stops it. Each poll clones the template
 * Message, asks for a batch of queued events, unpacks each one and routes it through Dispatch and
 * DispatchEvent to an invoker chosen by message name. Message and Channel must both be assigned
 * before the first handler is registered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net.Security;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using BranoMex.SDK.Exceptions;
using System.Windows.Forms;
using BranoMex.SDK.Types;

using System.Drawing.Design;

namespace BranoMex.SDK
{
  [ToolboxBitmap(typeof(BranoMex.SDK.EventReceiver), "Glyphs.EventReceiver.bmp")]
  public class EventReceiver : Component, IEventReceiver
  {
    public EventReceiver()
      : base()
    {
      fEventSinksByName = new Dictionary<string, EventSinkInfo>(8);
      fEventSinksByType = new Dictionary<Type, EventSinkInfo>(8);
      fNoResultsCounter = 0;
    }

    public EventReceiver(IContainer container) 
      : this()
    {
      // Adding this component to the container means that disposing the container disposes it,
      // which stops polling through Dispose.
      container.Add(this);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Stops the timer or unregisters from an active channel, so no callback reaches this
        // component after it is disposed.
        StopPolling();
      }
      base.Dispose(disposing);
    }

    #region IEventReceiver Members

    /// <summary>
    /// Template message. It is cloned for every poll request and for every incoming event, and its
    /// ClientID must not be empty or each poll fails.
    /// </summary>
    [Category("Polling")]
    public IMessage Message
    {
      get { return fMessage; }
      set { fMessage = value; }
    }
    private IMessage fMessage = null;

    private bool fActive = false;
    [Browsable(false)]
    public bool Active
    {
      get { return fActive; }
    }


    [Category("Polling")]
    public IClientChannel Channel
    {
      get { return fChannel; }
      set
      {
        // Delivery restarts on the new channel only if it was running. StopPolling runs while the
        // old channel is still assigned, so it unregisters from that one. The restart uses the
        // minimum interval, which discards any backed-off interval.
        bool wasActive = fActive;
        StopPolling();
        fChannel = value;
        if (wasActive && fChannel != null)
        {
          StartPolling(fMinimumPollInterval);
        }
      }
    }
    private IClientChannel fChannel = null;

    /// <summary>
    /// Timer period in milliseconds. A change takes effect only when polling next restarts.
    /// </summary>
    [DefaultValue(1000)]
    [Category("Polling")]
    public int MinimumPollInterval
    {
      get { return fMinimumPollInterval; }
      set { fMinimumPollInterval = value; }
    }
    private int fMinimumPollInterval = 1000;

    /// <summary>
    /// Upper bound for backing off. The interval doubles only if the result stays within this
    /// value, so with defaults it goes 1000, 2000, 4000, 8000 and then stays there because 16000
    /// exceeds 8000.
    /// </summary>
    [DefaultValue(8000)]
    [Category("Polling")]
    public int MaximumPollInterval
    {
      get { return fMaximumPollInterval; }
      set { fMaximumPollInterval = value; }
    }
    private int fMaximumPollInterval = 8000;

    /// <summary>
    /// Sent as MaxMessageCount in each poll request.
    /// </summary>
    [DefaultValue(10)]
    [Category("Polling")]
    public int MaximumMessagesPerPoll
    {
      get { return fMaximumMessagesPerPoll; }
      set { fMaximumMessagesPerPoll = value; }
    }
    private int fMaximumMessagesPerPoll = 10;

    [DefaultValue(true)]
    [Category("Polling")]
    public bool AdjustPollInterval
    {
      get { return fAdjustPollInterval; }
      set { fAdjustPollInterval = value; }
    }
    private bool fAdjustPollInterval = true;

    /// <summary>
    /// Current timer period. It means something only in timer mode.
    /// </summary>
    [Browsable(false)]
    public int CurrentPollInterval
    {
      get { return fPollInterval; }
    }

    /// <summary>
    /// When set, event dispatch and interval-change notifications go through Control.Invoke onto
    /// this control's thread, and the polling thread blocks until the handler returns.
    /// </summary>
    [Category("Polling")]
    public Control SynchronizeControl { get; set; }

    public event EventHandler OnPollIntervalChanged;

    public event EventHandler<ExceptionEventArgs> OnPollException;

    private void TriggerPollIntervalChanged()
    {
      // Without subscribers, the Invoke round-trip is skipped.
      if (OnPollIntervalChanged == null)
        return;

      if (SynchronizeControl != null)
        SynchronizeControl.Invoke(new SyncMethod(SynchronizedPollIntervalChanged));
      else
        OnPollIntervalChanged(this, EventArgs.Empty);
    }

    private void SynchronizedPollIntervalChanged()
    {
      if (OnPollIntervalChanged != null)
        OnPollIntervalChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raised directly on the polling thread, not through SynchronizeControl.
    /// </summary>
    private void TriggerPollException(Exception ex)
    {
      if (OnPollException != null)
        OnPollException(this, new ExceptionEventArgs(ex));
    }

    #region event registration

    public void RegisterEventHandler<TEventType>(object handler)
    {
      this.RegisterEventHandler(handler, typeof(TEventType));
    }

    public void RegisterEventHandler<TEventType>(object handler, ICustomEventInvoker invoker)
    {
      this.RegisterEventHandler(handler, typeof(TEventType), invoker);
    }

    public void RegisterEventHandler(object handler, Type eventType)
    {
      RegisterEventHandler(handler, eventType, null);
    }

    /// <summary>
    /// The first registration for an event type creates its EventSinkInfo. Later registrations
    /// reuse that record, so their invoker argument is ignored. The name comes from
    /// EventSinkAttribute or, when that is absent or empty, from the type name with any leading "I"
    /// or "i" removed, e.g. IChatEvents becomes "ChatEvents".
    /// </summary>
    public void RegisterEventHandler(object handler, Type eventType, ICustomEventInvoker invoker)
    {
      IROEventSink eventSink = handler as IROEventSink;
      if (eventSink == null)
        throw new System.ArgumentException("Provided event handler instance doesn't implement any Event Sink interface", "handler");

      EventSinkInfo eventSinkInfo;

      if (!fEventSinksByType.TryGetValue(eventType, out eventSinkInfo))
      {
        EventSinkAttribute eventSinkAttribute = TypeHelpers.GetCustomAttribute<EventSinkAttribute>(eventType);

        string eventName = null;
        Type invokerClass = null;
        if (eventSinkAttribute != null)
        {
          eventName = eventSinkAttribute.Name;
          invokerClass = eventSinkAttribute.InvokerClass;
        }
        
        if (eventName == null || eventName.Length == 0)
        {
          eventName = eventType.Name;
          if (eventName.StartsWith("I", StringComparison.OrdinalIgnoreCase))
            eventName = eventName.Substring(1);
        }

        eventSinkInfo = new EventSinkInfo(eventName, invokerClass, invoker);

        // Dictionary.Add throws if another type already uses this name. The by-name insert runs
        // first, so a clash leaves both dictionaries unchanged.
        fEventSinksByName.Add(eventName, eventSinkInfo);
        fEventSinksByType.Add(eventType, eventSinkInfo);
      }
      
      // A handler registered twice for the same type is stored only once.
      if (!eventSinkInfo.Handlers.Contains(eventSink))
        eventSinkInfo.Handlers.Add(eventSink);         
      
      // This call returns at once when already active, so only the first registration starts
      // delivery. If Message or Channel is missing it throws, but only after the handler has
      // already been added.
      this.StartPolling(fMinimumPollInterval);
    }

    public void RegisterEventHandler(object handler)
    {
      // Registers the handler under each implemented interface marked with EventSinkAttribute. A
      // handler that implements none is ignored without error.
      foreach (Type implementedInterface in handler.GetType().GetInterfaces())
      {
        if (TypeHelpers.IsAttributeDefined(implementedInterface, typeof(EventSinkAttribute)))
        {
          RegisterEventHandler(handler, implementedInterface);
        }
      }
    }

    public void UnregisterEventHandler<TEventType>(object handler)
    {
      this.UnregisterEventHandler(handler, typeof(TEventType));
    }

    public void UnregisterEventHandler(object handler)
    {
      IROEventSink eventSink = handler as IROEventSink;
      if (eventSink == null)
        return;

      // Check if we should stop the polling - see if there are any other event handlers remaining
      bool shouldStopPolling = true;
      // Removes the handler from every sink. Polling stops only when no sink has any handler left.
      foreach (EventSinkInfo eventSinkInfo in fEventSinksByType.Values)
      {
        eventSinkInfo.Handlers.Remove(eventSink);
        shouldStopPolling &= (eventSinkInfo.Handlers.Count == 0);
      }

      if (shouldStopPolling)
        StopPolling();
    }

    public void UnregisterEventHandler(object handler, Type eventType)
    {
      IROEventSink eventSink = handler as IROEventSink;
      if (eventSink == null)
        return;

      EventSinkInfo eventSinkInfo;
      // An unknown event type returns here without the stop check.
      if (!fEventSinksByType.TryGetValue(eventType, out eventSinkInfo))
        return;

      eventSinkInfo.Handlers.Remove(eventSink);

      // Check if we should stop the polling - see if there are any other event handlers remaining
      bool shouldStopPolling = true;
      foreach (EventSinkInfo eventSinkInfo1 in fEventSinksByType.Values)
      {
        shouldStopPolling &= (eventSinkInfo1.Handlers.Count == 0);
      }

      if (shouldStopPolling)
        StopPolling();
    }

    #endregion

    #region Polling

    /// <summary>
    /// Plain exceptions that propagate to RegisterEventHandler or the Channel setter.
    /// </summary>
    private void CheckProperties()
    {
      if (fMessage == null)
        throw new Exception("No Message component assigned");
      if (fChannel == null)
        throw new Exception("No Channel component assigned");
    }

    private int fPollInterval;

    /// <summary>
    /// The interval serves as both the initial delay and the period, so the first poll fires one
    /// interval after start. With an active channel no timer is created and the interval is
    /// ignored.
    /// </summary>
    private void StartPolling(int pollInterval)
    {
      if (fActive)
        return;

      CheckProperties();

      IActiveEventChannel tempActiveClientChannel = Channel as IActiveEventChannel;
      if (tempActiveClientChannel != null)
      {
        tempActiveClientChannel.RegisterEventReceiver(this);
        fActive = true;
      }
      else
      {
        if (fTimer == null)
        {
          fNoResultsCounter = 0;
          fPollInterval = pollInterval;
          fTimer = new System.Threading.Timer(Poll, null, fPollInterval, fPollInterval);
          fActive = true;
        }
      }
    }

    /// <summary>
    /// Can be called when nothing is running. It still unregisters from an active channel and
    /// disposes only an existing timer.
    /// </summary>
    private void StopPolling()
    {
      IActiveEventChannel tempActiveClientChannel = Channel as IActiveEventChannel;
      if (tempActiveClientChannel != null)
      {
        tempActiveClientChannel.UnregisterEventReceiver(this);
      }

      if (fTimer != null)
      {
        fTimer.Dispose();
        fTimer = null;
      }

      fActive = false;
    }

    private void FullPollingSpeed()
    {
      // Any non-empty poll resets the empty-poll count, but the timer is rebuilt only if the
      // period actually differs from the minimum.
      fNoResultsCounter = 0;
      if (fPollInterval != fMinimumPollInterval)
      {
        StopPolling();
        StartPolling(fMinimumPollInterval);
        TriggerPollIntervalChanged();
      }
    }

    private void DecreasePollingSpeed()
    {
      // Because StartPolling resets the counter, each doubling needs eleven consecutive empty
      // polls. Ten only count up, and the eleventh doubles the interval, e.g. from 1000 to 2000.
      if (fNoResultsCounter < 10)
      {
        fNoResultsCounter++;
        return;
      }
      // increase interval

      if (fPollInterval * 2 <= fMaximumPollInterval)
      {
        StopPolling();
        StartPolling(fPollInterval * 2);
        TriggerPollIntervalChanged();
      }
    }

    #region Poll mechanism

    private System.Threading.Timer fTimer;
    /// <summary>
    /// Guard so that a timer tick arriving while a poll is still running returns immediately.
    /// </summary>
    private bool fPolling = false;
    private int fNoResultsCounter = 0;

    /// <summary>
    /// Both dictionaries reference the same EventSinkInfo objects. The by-name dictionary is keyed
    /// by the InterfaceName of incoming messages.
    /// </summary>
    private Dictionary<string, EventSinkInfo> fEventSinksByName;
    private Dictionary<Type, EventSinkInfo> fEventSinksByType;

    /// <summary>
    /// Send a poll message to the server
    /// </summary>
    /// <param name="data">Unused - Timer callback parameter</param>
    private void Poll(object data)
    {
      // Overlapping ticks are dropped, not queued.
      if (fPolling)
        return;

      fPolling = true;
      try
      {
        int messagesLeft;

        // Repeats while the server reports MessagesLeft above zero, so a backlog drains within one
        // tick. For example, 25 queued events with a limit of 10 take three requests, leaving 15,
        // then 5, then 0.
        do
        {
          if (Message.ClientID == Guid.Empty)
          {
            // Thrown inside the try, so it surfaces through OnPollException.
            throw new InvalidMessageTypeException("Poll messages may not be sent with empty Client ID.");
          }

          // A clone is used so the template Message keeps its own state.
          IMessage message = Message.Clone();
          message.InitializeMessageEx(Channel, MessageType.Poll);

          message.WriteInt32("MaxMessageCount", fMaximumMessagesPerPoll);
          message.FinalizeMessage();

          Channel.Dispatch(message);

          // The reply is read back from the same message object that was dispatched.
          int messageCount = message.ReadInt32("MessageCount");
          messagesLeft = message.ReadInt32("MessagesLeft");

          if (messageCount > 0)
          {
            for (int i = 0; i < messageCount; i++)
            {
              // Events arrive as Binary fields named Message_0 to Message_(n-1). Each is
              // deserialised into a fresh clone of the template.
              Binary stream = (Binary)message.Read("Message_" + i, typeof(Binary), StreamingFormat.Default);
              IMessage eventMessage = Message.Clone();
              eventMessage.ReadFromStream(stream);

              Dispatch(eventMessage);
            }

            if (fAdjustPollInterval)
              FullPollingSpeed();
          }
          else
          {
            if (fAdjustPollInterval)
              DecreasePollingSpeed();
          }
        } while (messagesLeft > 0);
      }
      catch (Exception ex)
      {
        TriggerPollException(ex);
      }
      finally
      {
        fPolling = false;
      }
    }

    #endregion

    #region dispatching

    delegate void SyncEventHandler(IMessage message);
    delegate void SyncMethod();

    public void Dispatch(IMessage message)
    {
      // Only Event messages are accepted; any other type throws.
      switch (message.MessageType)
      {
        case MessageType.Event:
          if (SynchronizeControl != null)
            SynchronizeControl.Invoke(new SyncEventHandler(SynchronizedDispatchEvent), new object[] { message });
          else
            DispatchEvent(message);
          break;
        default:
          throw new InvalidMessageTypeException(string.Format("Unsupported messages type '{0}'.", message.MessageType.ToString()));
      }
    }

    public void Dispatch(System.IO.Stream stream)
    {
      // Builds a message from raw stream data using a clone of the template, then disposes it
      // after dispatch.
      IMessage message = Message.Clone();
      message.ReadFromStream(stream);
      Dispatch(message);
      message.Dispose();
    }

    private void SynchronizedDispatchEvent(IMessage receivedMessage)
    {
      DispatchEvent(receivedMessage);
    }

    private void DispatchEvent(IMessage message)
    {
      string eventSinkName = message.InterfaceName;

      EventSinkInfo eventSinkInfo;
      // Messages whose interface name has no registered sink, or whose sink has no handlers, are
      // dropped silently.
      if (!fEventSinksByName.TryGetValue(eventSinkName, out eventSinkInfo) || eventSinkInfo.Handlers.Count == 0)
        return;

      InvokeEvent(eventSinkInfo, message);
    }

    /// <summary>
    /// Invoke the event on a previously-registered Event Sink or through the provided ICustomEventInvoker
    /// </summary>
    private static void InvokeEvent(EventSinkInfo eventSinkInfo, IMessage message)
    {
      // An invoker class named by the attribute takes precedence over a custom invoker. Its public
      // static method "Invoke_" plus MessageName receives the handler list and the message, e.g.
      // MessageName "NewMessage" calls Invoke_NewMessage. If neither invoker is set, the event is
      // dropped.
      if (eventSinkInfo.EventInvokerType != null)
      {
        MethodInfo invokeMethod = eventSinkInfo.EventInvokerType.GetMethod("Invoke_" + message.MessageName,
          BindingFlags.Public | BindingFlags.Static);

        invokeMethod.Invoke(null, new object[] { eventSinkInfo.Handlers, message });
      }
      else if (eventSinkInfo.CustomEventInvoker != null)
      {
        eventSinkInfo.CustomEventInvoker.Invoke(message.MessageName, eventSinkInfo.Handlers, message);
      }
    }
    #endregion


    #endregion

    #endregion
  }
}
