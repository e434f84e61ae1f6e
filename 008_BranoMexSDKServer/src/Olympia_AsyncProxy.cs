/*
 * Implements IOlympia_Async as a client proxy built on OlympiaSessionManager_AsyncProxy, which
 * supplies the inherited session-manager calls. Each Begin method takes a message from
 * __GetMessage and initializes it as a request for its own method name. It then writes the
 * arguments under their parameter names, finalizes the message and hands it to the client
 * channel's AsyncDispatch, whose IAsyncResult goes back to the caller. Each End method recovers
 * the message from that result, reads any outputs and clears it.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.SDK.Server {
public class Olympia_AsyncProxy : OlympiaSessionManager_AsyncProxy, IOlympia_Async, IOlympiaSessionManager_Async, BranoMex.SDK.IROService_Async, BranoMex.SDK.IROService {
  /// <summary>
  /// All four constructors just forward to the base. Two are built over a message and client
  /// channel, two over a remote service, and one of each also takes an interface name override.
  /// </summary>
  public Olympia_AsyncProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel) : base(aMessage, aClientChannel) {
  }
  public Olympia_AsyncProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel, string aOverrideInterfaceName) : base(aMessage, aClientChannel, aOverrideInterfaceName) {
  }
  public Olympia_AsyncProxy(BranoMex.SDK.IRemoteService aRemoteService) : base(aRemoteService) {
  }
  public Olympia_AsyncProxy(BranoMex.SDK.IRemoteService aRemoteService, string aOverrideInterfaceName) : base(aRemoteService, aOverrideInterfaceName) {
  }
  /// <summary>
  /// Olympia is the default interface name. Request messages are addressed with
  /// __GetActiveInterfaceName rather than with this value directly.
  /// </summary>
  protected override string __GetInterfaceName() {
    return "Olympia";
  }
  public virtual System.IAsyncResult BeginStoreMessageEx(string SourceSessionID, System.Guid[] DestinationSessionIDs, BranoMex.SDK.Types.Binary Data, System.AsyncCallback __Callback, object __UserData) {
    var __Message = this.__GetMessage();
    // Addresses the request with ROOlympia, the active interface name and the method name
    // StoreMessageEx before any argument is written.
    __Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "StoreMessageEx");
    // The session id is streamed as an ANSI string. The Guid array and the Binary payload use the
    // generic Write, with their declared type and the default streaming format.
    __Message.WriteAnsiString("SourceSessionID", SourceSessionID);
    __Message.Write("DestinationSessionIDs", DestinationSessionIDs, typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default);
    __Message.Write("Data", Data, typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default);
    __Message.FinalizeMessage();
    // The IAsyncResult returned here carries the message, which EndStoreMessageEx later reaches
    // through IClientAsyncResult.
    return ((BranoMex.SDK.IClientChannel)__ClientChannel).AsyncDispatch(__Message, __Callback, __UserData);
  }
  public virtual void EndStoreMessageEx(System.IAsyncResult __AsyncResult) {
    // The result passed in must implement IClientAsyncResult, or this cast throws
    // InvalidCastException.
    var __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
    // There is no output to read, so the message is only cleared.
    __Message.Clear();
  }
  public virtual System.IAsyncResult BeginRemoveEventMessage(string SessionID, System.Guid[] EventID, System.AsyncCallback __Callback, object __UserData) {
    var __Message = this.__GetMessage();
    __Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "RemoveEventMessage");
    __Message.WriteAnsiString("SessionID", SessionID);
    __Message.Write("EventID", EventID, typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default);
    __Message.FinalizeMessage();
    return ((BranoMex.SDK.IClientChannel)__ClientChannel).AsyncDispatch(__Message, __Callback, __UserData);
  }
  public virtual void EndRemoveEventMessage(System.IAsyncResult __AsyncResult) {
    var __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
    __Message.Clear();
  }
  public virtual System.IAsyncResult BeginGetMessagesEx(string SessionID, System.AsyncCallback __Callback, object __UserData) {
    var __Message = this.__GetMessage();
    __Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "GetMessagesEx");
    // GetMessagesEx sends only the session id; its results come back through EndGetMessagesEx.
    __Message.WriteAnsiString("SessionID", SessionID);
    __Message.FinalizeMessage();
    return ((BranoMex.SDK.IClientChannel)__ClientChannel).AsyncDispatch(__Message, __Callback, __UserData);
  }
  public virtual void EndGetMessagesEx(System.IAsyncResult __AsyncResult, out System.Guid[] EventIDs, out BranoMex.SDK.Types.Binary[] EventData) {
    var __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
    // Both outputs are read by name with their array types and cast back. The reads come before
    // Clear, as in every End method here.
    EventIDs = (System.Guid[])__Message.Read("EventIDs", typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default);
    EventData = (BranoMex.SDK.Types.Binary[])__Message.Read("EventData", typeof(BranoMex.SDK.Types.Binary[]), BranoMex.SDK.StreamingFormat.Default);
    __Message.Clear();
  }
  /// <summary>
  /// Register and Unregister send the same single Guid array of session ids and differ only in the
  /// method name.
  /// </summary>
  public virtual System.IAsyncResult BeginRegisterActiveEvents(System.Guid[] SessionIDs, System.AsyncCallback __Callback, object __UserData) {
    var __Message = this.__GetMessage();
    __Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "RegisterActiveEvents");
    __Message.Write("SessionIDs", SessionIDs, typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default);
    __Message.FinalizeMessage();
    return ((BranoMex.SDK.IClientChannel)__ClientChannel).AsyncDispatch(__Message, __Callback, __UserData);
  }
  public virtual void EndRegisterActiveEvents(System.IAsyncResult __AsyncResult) {
    var __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
    __Message.Clear();
  }
  public virtual System.IAsyncResult BeginUnregisterActiveEvents(System.Guid[] SessionIDs, System.AsyncCallback __Callback, object __UserData) {
    var __Message = this.__GetMessage();
    __Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "UnregisterActiveEvents");
    __Message.Write("SessionIDs", SessionIDs, typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default);
    __Message.FinalizeMessage();
    return ((BranoMex.SDK.IClientChannel)__ClientChannel).AsyncDispatch(__Message, __Callback, __UserData);
  }
  public virtual void EndUnregisterActiveEvents(System.IAsyncResult __AsyncResult) {
    var __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
    __Message.Clear();
  }
  public virtual System.IAsyncResult BeginLogin(string UserName, string Password, System.AsyncCallback __Callback, object __UserData) {
    var __Message = this.__GetMessage();
    __Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "Login");
    // Login is the only call here that streams its strings as wide strings; the session ids in the
    // other calls go as ANSI strings.
    __Message.WriteWideString("UserName", UserName);
    __Message.WriteWideString("Password", Password);
    __Message.FinalizeMessage();
    return ((BranoMex.SDK.IClientChannel)__ClientChannel).AsyncDispatch(__Message, __Callback, __UserData);
  }
  public virtual void EndLogin(System.IAsyncResult __AsyncResult) {
    var __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
    __Message.Clear();
  }
  public virtual System.IAsyncResult BeginLogout(System.AsyncCallback __Callback, object __UserData) {
    var __Message = this.__GetMessage();
    // Logout carries no arguments, so the request is initialized and then finalized with nothing
    // written in between.
    __Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "Logout");
    __Message.FinalizeMessage();
    return ((BranoMex.SDK.IClientChannel)__ClientChannel).AsyncDispatch(__Message, __Callback, __UserData);
  }
  public virtual void EndLogout(System.IAsyncResult __AsyncResult) {
    var __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
    __Message.Clear();
  }
}}

#pragma warning restore 1591
