// Stand-in for the master session server (see Program.cs): its ROSessionManager service, the calls
// MasterServerSessionManager makes, with the invoker the code generator would write.
using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.SDK.Server.ClassFactories;
using BranoMex.SDK.Server.MasterServer;
using BranoMex.SDK.Types;

namespace SessionServer
{
  [Service(Name = "ROSessionManager", InvokerClass = typeof(ROSessionManager_Invoker))]
  [StandardClassFactory]
  public class ROSessionManagerService : Service
  {
    public bool CreateSession(string sessionId, Binary sessionData)
    {
      return SessionStore.Create(sessionId, null, sessionData == null ? new byte[0] : sessionData.ToArray());
    }

    public TROUserSession ReadSession(string sessionId)
    {
      var stored = SessionStore.Read(sessionId);
      if (stored == null)
        return null;
      return new TROUserSession { SessionID = stored.SessionId, Created = stored.Created, LastAccessed = stored.LastAccessed, Data = new Binary(stored.Data) };
    }

    public void UpdateSession(string sessionId, Binary sessionData)
    {
      SessionStore.Update(sessionId, sessionData.ToArray());
    }

    public bool DeleteSession(string sessionId)
    {
      return SessionStore.Delete(sessionId);
    }

    public int GetSessionCount()
    {
      return SessionStore.All(null).Count;
    }

    public int GetTimeout()
    {
      return SessionStore.Timeout;
    }

    public void SetTimeout(int value)
    {
      SessionStore.Timeout = value;
    }
  }

  [Invoker]
  public class ROSessionManager_Invoker
  {
    private const string LIBRARY = "ROMasterServerLibrary";
    private const string SERVICE = "ROSessionManager";

    private static ROSessionManagerService Service(IROService instance)
    {
      return (ROSessionManagerService)instance;
    }

    private static void Respond(IMessage message, IServerChannelInfo channelInfo, string name, out ResponseOptions options)
    {
      message.InitializeResponseMessage(channelInfo, LIBRARY, SERVICE, name);
      options = ResponseOptions.roDefault;
    }

    public static void Invoke_CreateSession(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var sessionId = __Message.ReadAnsiString("SessionID");
      var sessionData = (Binary)__Message.Read("SessionData", typeof(Binary), StreamingFormat.Native);
      var result = Service(__Instance).CreateSession(sessionId, sessionData);
      Respond(__Message, __ServerChannelInfo, "CreateSessionResponse", out __oResponseOptions);
      __Message.WriteBoolean("Result", result);
      __Message.FinalizeMessage();
    }

    public static void Invoke_ReadSession(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var result = Service(__Instance).ReadSession(__Message.ReadAnsiString("SessionID"));
      Respond(__Message, __ServerChannelInfo, "ReadSessionResponse", out __oResponseOptions);
      __Message.Write("Result", result, typeof(TROUserSession), StreamingFormat.Native);
      __Message.FinalizeMessage();
    }

    public static void Invoke_UpdateSession(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var sessionId = __Message.ReadAnsiString("SessionID");
      var sessionData = (Binary)__Message.Read("SessionData", typeof(Binary), StreamingFormat.Native);
      Service(__Instance).UpdateSession(sessionId, sessionData);
      Respond(__Message, __ServerChannelInfo, "UpdateSessionResponse", out __oResponseOptions);
      __Message.FinalizeMessage();
    }

    public static void Invoke_DeleteSession(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var result = Service(__Instance).DeleteSession(__Message.ReadAnsiString("SessionID"));
      Respond(__Message, __ServerChannelInfo, "DeleteSessionResponse", out __oResponseOptions);
      __Message.WriteBoolean("Result", result);
      __Message.FinalizeMessage();
    }

    public static void Invoke_GetSessionCount(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var result = Service(__Instance).GetSessionCount();
      Respond(__Message, __ServerChannelInfo, "GetSessionCountResponse", out __oResponseOptions);
      __Message.WriteInt32("Result", result);
      __Message.FinalizeMessage();
    }

    public static void Invoke_GetTimeout(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      var result = Service(__Instance).GetTimeout();
      Respond(__Message, __ServerChannelInfo, "GetTimeoutResponse", out __oResponseOptions);
      __Message.WriteInt32("Result", result);
      __Message.FinalizeMessage();
    }

    public static void Invoke_SetTimeout(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)
    {
      Service(__Instance).SetTimeout(__Message.ReadInt32("value"));
      Respond(__Message, __ServerChannelInfo, "SetTimeoutResponse", out __oResponseOptions);
      __Message.FinalizeMessage();
    }
  }
}
