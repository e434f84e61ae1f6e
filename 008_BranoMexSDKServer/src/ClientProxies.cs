/*
 * Declares the asynchronous client contract for the Olympia session-manager service in the
 * Begin/End pattern. Each Begin method takes the call's inputs plus a callback and a user-state
 * object, and returns an IAsyncResult. The matching End method takes that same IAsyncResult back
 * and yields the call's result or out values. IOlympia_Async inherits every session-manager pair
 * and adds message, event and login calls; Olympia_AsyncProxy implements it.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.SDK.Server
{
  #pragma warning disable 1591

  /// <summary>
  /// Session-manager operations. Each Begin is paired with its own End, which must be given the
  /// IAsyncResult that Begin returned in order to complete the call and obtain its result.
  /// </summary>
  public interface IOlympiaSessionManager_Async : IROService_Async
  {
    IAsyncResult BeginReadConfiguration(AsyncCallback __Callback, Object __UserData);
    OlympiaSessionManagerConfiguration EndReadConfiguration(IAsyncResult __AsyncResult);

    IAsyncResult BeginUpdateConfiguration(OlympiaSessionManagerConfiguration Configuration, AsyncCallback __Callback, Object __UserData);
    void EndUpdateConfiguration(IAsyncResult __AsyncResult);

    /// <summary>
    /// Session data travels as a Binary blob, and EndCreateSession reports the outcome as a
    /// Boolean.
    /// </summary>
    IAsyncResult BeginCreateSession(string SessionID, string ApplicationID, BranoMex.SDK.Types.Binary SessionData, AsyncCallback __Callback, Object __UserData);
    System.Boolean EndCreateSession(IAsyncResult __AsyncResult);

    IAsyncResult BeginReadSession(string SessionID, AsyncCallback __Callback, Object __UserData);
    OlympiaUserSession EndReadSession(IAsyncResult __AsyncResult);

    IAsyncResult BeginCheckSession(string SessionID, AsyncCallback __Callback, Object __UserData);
    System.Boolean EndCheckSession(IAsyncResult __AsyncResult);

    IAsyncResult BeginUpdateSession(string SessionID, BranoMex.SDK.Types.Binary SessionData, AsyncCallback __Callback, Object __UserData);
    void EndUpdateSession(IAsyncResult __AsyncResult);

    IAsyncResult BeginDeleteSession(string SessionID, AsyncCallback __Callback, Object __UserData);
    System.Boolean EndDeleteSession(IAsyncResult __AsyncResult);

    IAsyncResult BeginClearSessions(string ApplicationID, AsyncCallback __Callback, Object __UserData);
    void EndClearSessions(IAsyncResult __AsyncResult);

    IAsyncResult BeginGetSessionCount(string ApplicationID, AsyncCallback __Callback, Object __UserData);
    int EndGetSessionCount(IAsyncResult __AsyncResult);

    IAsyncResult BeginGetAllSessions(string ApplicationID, AsyncCallback __Callback, Object __UserData);
    System.Guid[] EndGetAllSessions(IAsyncResult __AsyncResult);

    IAsyncResult BeginStoreMessage(string SourceSessionID, BranoMex.SDK.Types.Binary MessageData, AsyncCallback __Callback, Object __UserData);
    void EndStoreMessage(IAsyncResult __AsyncResult);

    IAsyncResult BeginGetMessages(string SessionID, AsyncCallback __Callback, Object __UserData);
    /// <summary>
    /// Here End yields two values from the one completed call: the int return value and the
    /// MessageData out parameter.
    /// </summary>
    int EndGetMessages(IAsyncResult __AsyncResult, out BranoMex.SDK.Types.Binary MessageData);

    IAsyncResult BeginGetTimeout(AsyncCallback __Callback, Object __UserData);
    int EndGetTimeout(IAsyncResult __AsyncResult);

    /// <summary>
    /// The timeout is exposed as two separate calls, GetTimeout and SetTimeout, each with its own
    /// Begin/End pair.
    /// </summary>
    IAsyncResult BeginSetTimeout(int value, AsyncCallback __Callback, Object __UserData);
    void EndSetTimeout(IAsyncResult __AsyncResult);

    IAsyncResult BeginRegisterForSessionEvents(string aApplicationID, AsyncCallback __Callback, Object __UserData);
    void EndRegisterForSessionEvents(IAsyncResult __AsyncResult);
  }
  /// <summary>
  /// Extends the session-manager contract, so an implementation must provide all of those pairs as
  /// well as the ones below.
  /// </summary>
  public interface IOlympia_Async : IOlympiaSessionManager_Async
  {
    /// <summary>
    /// Unlike StoreMessage, the Ex form names its destination sessions explicitly as a Guid array.
    /// </summary>
    IAsyncResult BeginStoreMessageEx(string SourceSessionID, System.Guid[] DestinationSessionIDs, BranoMex.SDK.Types.Binary Data, AsyncCallback __Callback, Object __UserData);
    void EndStoreMessageEx(IAsyncResult __AsyncResult);

    IAsyncResult BeginRemoveEventMessage(string SessionID, System.Guid[] EventID, AsyncCallback __Callback, Object __UserData);
    void EndRemoveEventMessage(IAsyncResult __AsyncResult);

    IAsyncResult BeginGetMessagesEx(string SessionID, AsyncCallback __Callback, Object __UserData);
    /// <summary>
    /// Event ids and event data come back as two separate out arrays from a single completed call.
    /// </summary>
    void EndGetMessagesEx(IAsyncResult __AsyncResult, out System.Guid[] EventIDs, out BranoMex.SDK.Types.Binary[] EventData);

    IAsyncResult BeginRegisterActiveEvents(System.Guid[] SessionIDs, AsyncCallback __Callback, Object __UserData);
    void EndRegisterActiveEvents(IAsyncResult __AsyncResult);

    IAsyncResult BeginUnregisterActiveEvents(System.Guid[] SessionIDs, AsyncCallback __Callback, Object __UserData);
    void EndUnregisterActiveEvents(IAsyncResult __AsyncResult);

    IAsyncResult BeginLogin(string UserName, string Password, AsyncCallback __Callback, Object __UserData);
    void EndLogin(IAsyncResult __AsyncResult);

    IAsyncResult BeginLogout(AsyncCallback __Callback, Object __UserData);
    void EndLogout(IAsyncResult __AsyncResult);
  }
}
#pragma warning restore 1591
