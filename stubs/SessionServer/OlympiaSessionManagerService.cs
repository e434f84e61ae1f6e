// Stand-in for the Olympia session server (see Program.cs): its OlympiaSessionManager service, the
// calls OlympiaServerSessionManager and OlympiaMessageQueueManager make, with the invoker the code
// generator would write.
using System;
using System.Linq;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.SDK.Server.ClassFactories;
using BranoMex.SDK.Types;

namespace SessionServer
{
  [Service(Name = "OlympiaSessionManager", InvokerClass = typeof(OlympiaSessionManager_Invoker))]
  [StandardClassFactory]
  public class OlympiaSessionManagerService : Service
  {
    public bool CreateSession(string sessionId, string applicationId, Binary sessionData)
    {
      return SessionStore.Create(sessionId, applicationId, sessionData == null ? new byte[0] : sessionData.ToArray());
    }

    public OlympiaUserSession ReadSession(string sessionId)
    {
      var stored = SessionStore.Read(sessionId);
      if (stored == null)
        return null;
      return new OlympiaUserSession { SessionID = stored.SessionId, Created = stored.Created, LastAccessed = stored.LastAccessed, Data = new Binary(stored.Data) };
    }

    public void TouchSession(string sessionId)
    {
      SessionStore.Touch(sessionId);
    }

    public void UpdateSession(string sessionId, Binary sessionData)
    {
      SessionStore.Update(sessionId, sessionData.ToArray());
    }

    public bool DeleteSession(string sessionId)
    {
      return SessionStore.Delete(sessionId);
    }

    public int GetSessionCount(string applicationId)
    {
      return SessionStore.All(applicationId).Count;
    }

    public Guid[] GetAllSessions(string applicationId)
    {
      return SessionStore.All(applicationId).Select(s => new Guid(s.SessionId)).ToArray();
    }

    public void StoreMessageEx(string sourceId, Guid[] destinationId, Binary data)
    {
      MessageStore.Store(destinationId, data.ToArray());
    }

    public void GetMessagesEx(string sessionId, out Guid[] eventId, out Binary[] eventData)
    {
      var messages = MessageStore.Read(sessionId);
      eventId = messages.Select(m => m.Key).ToArray();
      eventData = messages.Select(m => new Binary(m.Value)).ToArray();
    }

    public void RemoveEventMessage(string sessionId, Guid[] eventId)
    {
      MessageStore.Remove(sessionId, eventId);
    }
  }

  [Invoker]
  public class OlympiaSessionManager_Invoker
  {
    private const string LIBRARY = "NewLibrary";
    private const string SERVICE = "OlympiaSessionManager";

    private static OlympiaSessionManagerService Service(IROService instance)
    {
      return (OlympiaSessionManagerService)instance;
    }

    private static void Respond(IMessage message, IServerChannelInfo channelInfo, string name, out ResponseOptions options)
    {
      message.InitializeResponseMessage(channelInfo, LIBRARY, SERVICE, name);
      options = ResponseOptions.roDefault;
    }

    public static void Invoke_CreateSession(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var sessionId = __Message.ReadAnsiString("sessionId");
      var applicationId = __Message.ReadAnsiString("applicationId");
      var sessionData = (Binary)__Message.Read("sessionData", typeof(Binary), StreamingFormat.Standard);
      var result = Service(__Instance).CreateSession(sessionId, applicationId, sessionData);
      Respond(__Message, __ServerChannelInfo, "CreateSessionResponse", out __oResponseOptions);
      __Message.WriteBoolean("Result", result);
      __Message.FinalizeMessage();
    }

    public static void Invoke_ReadSession(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var result = Service(__Instance).ReadSession(__Message.ReadAnsiString("sessionId"));
      Respond(__Message, __ServerChannelInfo, "ReadSessionResponse", out __oResponseOptions);
      __Message.Write("Result", result, typeof(OlympiaUserSession), StreamingFormat.Standard);
      __Message.FinalizeMessage();
    }

    public static void Invoke_TouchSession(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      Service(__Instance).TouchSession(__Message.ReadAnsiString("sessionId"));
      Respond(__Message, __ServerChannelInfo, "TouchSessionResponse", out __oResponseOptions);
      __Message.FinalizeMessage();
    }

    public static void Invoke_UpdateSession(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var sessionId = __Message.ReadAnsiString("sessionId");
      var sessionData = (Binary)__Message.Read("sessionData", typeof(Binary), StreamingFormat.Standard);
      Service(__Instance).UpdateSession(sessionId, sessionData);
      Respond(__Message, __ServerChannelInfo, "UpdateSessionResponse", out __oResponseOptions);
      __Message.FinalizeMessage();
    }

    public static void Invoke_DeleteSession(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var result = Service(__Instance).DeleteSession(__Message.ReadAnsiString("sessionId"));
      Respond(__Message, __ServerChannelInfo, "DeleteSessionResponse", out __oResponseOptions);
      __Message.WriteBoolean("Result", result);
      __Message.FinalizeMessage();
    }

    public static void Invoke_GetSessionCount(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var result = Service(__Instance).GetSessionCount(__Message.ReadAnsiString("applicationId"));
      Respond(__Message, __ServerChannelInfo, "GetSessionCountResponse", out __oResponseOptions);
      __Message.WriteInt32("Result", result);
      __Message.FinalizeMessage();
    }

    public static void Invoke_GetAllSessions(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var result = Service(__Instance).GetAllSessions(__Message.ReadAnsiString("applicationId"));
      Respond(__Message, __ServerChannelInfo, "GetAllSessionsResponse", out __oResponseOptions);
      __Message.Write("Result", result, typeof(Guid[]), StreamingFormat.Standard);
      __Message.FinalizeMessage();
    }

    public static void Invoke_StoreMessageEx(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var sourceId = __Message.ReadAnsiString("sourceId");
      var destinationId = (Guid[])__Message.Read("destinationId", typeof(Guid[]), StreamingFormat.Standard);
      var data = (Binary)__Message.Read("data", typeof(Binary), StreamingFormat.Standard);
      Service(__Instance).StoreMessageEx(sourceId, destinationId, data);
      Respond(__Message, __ServerChannelInfo, "StoreMessageExResponse", out __oResponseOptions);
      __Message.FinalizeMessage();
    }

    public static void Invoke_GetMessagesEx(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      Guid[] eventId;
      Binary[] eventData;
      Service(__Instance).GetMessagesEx(__Message.ReadAnsiString("sessionId"), out eventId, out eventData);
      Respond(__Message, __ServerChannelInfo, "GetMessagesExResponse", out __oResponseOptions);
      __Message.Write("eventId", eventId, typeof(Guid[]), StreamingFormat.Standard);
      __Message.Write("eventData", eventData, typeof(Binary[]), StreamingFormat.Standard);
      __Message.FinalizeMessage();
    }

    public static void Invoke_RemoveEventMessage(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var sessionId = __Message.ReadAnsiString("sessionId");
      var eventId = (Guid[])__Message.Read("eventId", typeof(Guid[]), StreamingFormat.Standard);
      Service(__Instance).RemoveEventMessage(sessionId, eventId);
      Respond(__Message, __ServerChannelInfo, "RemoveEventMessageResponse", out __oResponseOptions);
      __Message.FinalizeMessage();
    }
  }
}
