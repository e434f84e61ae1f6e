using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Keeps the event queues on an Olympia server reached through Channel. NetworkServer makes it
  /// for SessionManager type="Olympia"; the talk with the Olympia server comes with the issue of
  /// the other session managers, and until then every queue call fails with
  /// NotSupportedException.
  /// </summary>
  public class OlympiaMessageQueueManager : MessageQueueManager
  {
    public OlympiaMessageQueueManager()
    {
      MaxPoolSize = 25;
    }

    public IClientChannel Channel { get; set; }
    public int MaxPoolSize { get; set; }

    public override IMessageQueue FindMessageQueue(Guid clientId)
    {
      throw NotAvailable();
    }

    public override IMessageQueue GetMessageQueue(Guid clientId)
    {
      throw NotAvailable();
    }

    public override void DestroyMessageQueue(Guid clientId)
    {
      throw NotAvailable();
    }

    private static Exception NotAvailable()
    {
      return new NotSupportedException("The Olympia message queue manager is not available in this build; use SessionManager type=\"Memory\".");
    }
  }
}
