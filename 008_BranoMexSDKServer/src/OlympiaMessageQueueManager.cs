using System;
using System.IO;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Types;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Keeps the event queues on an Olympia server reached through Channel, so that an event queued
  /// by one server process is delivered by whichever serves its client; NetworkServer makes it
  /// for SessionManager type="Olympia".
  /// </summary>
  public class OlympiaMessageQueueManager : MessageQueueManager
  {
    public OlympiaMessageQueueManager()
    {
      MaxPoolSize = 25;
    }

    public IClientChannel Channel { get; set; }
    public int MaxPoolSize { get; set; }

    internal IOlympiaSessionManager Olympia
    {
      get { return new OlympiaSessionManager_Proxy(new BinMessage(), Channel); }
    }

    /// <summary>The client's queue lives on the Olympia server, so there always is one.</summary>
    public override IMessageQueue FindMessageQueue(Guid clientId)
    {
      return new OlympiaMessageQueue(this, clientId);
    }

    public override IMessageQueue GetMessageQueue(Guid clientId)
    {
      return new OlympiaMessageQueue(this, clientId);
    }

    public override void DestroyMessageQueue(Guid clientId)
    {
      Guid[] eventIds;
      Binary[] eventData;
      var olympia = Olympia;
      olympia.GetMessagesEx(clientId.ToString("B"), out eventIds, out eventData);
      if (eventIds != null && eventIds.Length > 0)
        olympia.RemoveEventMessage(clientId.ToString("B"), eventIds);
    }
  }

  /// <summary>One client's events on the Olympia server, oldest first.</summary>
  public class OlympiaMessageQueue : MessageQueue
  {
    private readonly OlympiaMessageQueueManager fOwner;
    private readonly object fSyncRoot = new object();

    public OlympiaMessageQueue(OlympiaMessageQueueManager owner, Guid clientId)
      : base(clientId)
    {
      fOwner = owner;
    }

    private string SessionId
    {
      get { return ClientId.ToString("B"); }
    }

    private int Read(out Guid[] eventIds, out Binary[] eventData)
    {
      fOwner.Olympia.GetMessagesEx(SessionId, out eventIds, out eventData);
      return eventIds == null ? 0 : eventIds.Length;
    }

    public override int Count
    {
      get
      {
        Guid[] eventIds;
        Binary[] eventData;
        return Read(out eventIds, out eventData);
      }
    }

    public override Stream PeekMessage()
    {
      Guid[] eventIds;
      Binary[] eventData;
      return Read(out eventIds, out eventData) == 0 ? null : new MemoryStream(eventData[0].ToArray());
    }

    public override Stream PopMessage()
    {
      Guid[] eventIds;
      Binary[] eventData;
      if (Read(out eventIds, out eventData) == 0)
        throw new InvalidOperationException("The message queue is empty.");
      fOwner.Olympia.RemoveEventMessage(SessionId, new[] { eventIds[0] });
      return new MemoryStream(eventData[0].ToArray());
    }

    public override void QueueMessage(Stream message)
    {
      message.Position = 0;
      fOwner.Olympia.StoreMessageEx(SessionId, new[] { ClientId }, new Binary(StreamHelpers.StreamToBuffer(message)));
    }

    public override void Lock()
    {
      System.Threading.Monitor.Enter(fSyncRoot);
    }

    public override void Unlock()
    {
      System.Threading.Monitor.Exit(fSyncRoot);
    }
  }
}
