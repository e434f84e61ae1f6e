/*
 * Turns each session-manager operation into a remote call. Every method follows the same sequence:
 * take a message from the Proxy base, initialise it as a request for one named operation, write
 * the arguments under fixed parameter names, finalise it, dispatch it over ClientChannel, then
 * read any result or out values back from the same message. Because results are read from that
 * same object straight after Dispatch, Dispatch must leave the reply in it. Each message is handed
 * back through ___ClearMessage in a finally block, so it is released even when dispatching or
 * reading throws.
 */
using System;

using BranoMex.SDK;

namespace BranoMex.SDK.Server {
  public class OlympiaSessionManager_Proxy : BranoMex.SDK.Proxy, IOlympiaSessionManager {
    /// <summary>
    /// Each constructor only forwards its arguments to the Proxy base. The overloads differ in what
    /// the caller supplies: a message and channel, a remote service, or an address given as a Uri
    /// or a string.
    /// </summary>
    public OlympiaSessionManager_Proxy(IMessage message, IClientChannel clientChannel) : base(message, clientChannel) { }
    
/// <summary>
/// These overloads also pass an explicit interface name to the base. The requests below put
/// ActiveInterfaceName on the wire rather than the InterfaceName literal, so what is sent depends
/// on how the base resolves that property.
/// </summary>
public OlympiaSessionManager_Proxy(IMessage message, IClientChannel clientChannel, string interfaceName) : base(message, clientChannel, interfaceName) { }
public OlympiaSessionManager_Proxy(IRemoteService remoteService) : base(remoteService) { }
    
public OlympiaSessionManager_Proxy(IRemoteService remoteService, string interfaceName) : base(remoteService, interfaceName) { }
public OlympiaSessionManager_Proxy(Uri uri) : base(uri) { }

/// <summary>
/// Fixed interface name reported by this proxy; the string overload of the constructor sits on the
/// same line.
/// </summary>
public OlympiaSessionManager_Proxy(string url) : base(url) { } public override string InterfaceName { get { return "OlympiaSessionManager";  } }  
	public virtual OlympiaSessionManagerConfiguration ReadConfiguration()	{
		// Every message taken here is paired with the ___ClearMessage call in the finally block at
		// the end of the method; keep that pairing in any new method.
		IMessage __loc__Message = ___GetMessage();
		OlympiaSessionManagerConfiguration __loc_Result; try { 
// The arguments are the channel (the as-cast gives null if ClientChannel is not an IChannel), the
// literal library name, the active interface name, and the operation name, which must match the
// server-side operation exactly.
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "ReadConfiguration");
		// FinalizeMessage closes the request. Every Write must come before it and Dispatch after
		// it; this operation has no parameters.
		__loc__Message.FinalizeMessage();
		// Once Dispatch returns, the reply is read by parameter name "Result" as an object of the
		// declared type in Standard format, then cast.
		this.ClientChannel.Dispatch(__loc__Message);System.Object tempVar_Result = (System.Object)__loc__Message.Read("Result", typeof(OlympiaSessionManagerConfiguration), StreamingFormat.Standard);
		__loc_Result = (OlympiaSessionManagerConfiguration)tempVar_Result;
		// The return happens inside the try, so the result is captured before the finally block
		// clears the message.
		return __loc_Result; } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void UpdateConfiguration(OlympiaSessionManagerConfiguration configuration)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "UpdateConfiguration");
// The argument is written under the wire name "configuration"; renaming it on only one side would
// break the call.
__loc__Message.Write("configuration", configuration, typeof(OlympiaSessionManagerConfiguration), StreamingFormat.Standard);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual bool CheckSession(string sessionId)	{
		IMessage __loc__Message = ___GetMessage();
		bool __loc_Result; try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "CheckSession");
// Identifiers are written with WriteAnsiString, while Login uses WriteUtf8String. Use the same
// writer the server expects for each parameter, because that choice fixes the encoding on the
// wire.
__loc__Message.WriteAnsiString("sessionId", sessionId);
		__loc__Message.FinalizeMessage();
		// A boolean reply is read with ReadBoolean rather than the generic Read and cast.
		this.ClientChannel.Dispatch(__loc__Message); __loc_Result = __loc__Message.ReadBoolean("Result");
		return __loc_Result; } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual bool CreateSession(string sessionId, string applicationId, BranoMex.SDK.Types.Binary sessionData)	{
		IMessage __loc__Message = ___GetMessage();
		bool __loc_Result; try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "CreateSession");
__loc__Message.WriteAnsiString("sessionId", sessionId);
__loc__Message.WriteAnsiString("applicationId", applicationId);
// Binary payloads go through the generic Write with the type passed explicitly, and in Standard
// format.
__loc__Message.Write("sessionData", sessionData, typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Standard);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message); __loc_Result = __loc__Message.ReadBoolean("Result");
		return __loc_Result; } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual OlympiaUserSession ReadSession(string sessionId)	{
		IMessage __loc__Message = ___GetMessage();
		OlympiaUserSession __loc_Result; try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "ReadSession");
__loc__Message.WriteAnsiString("sessionId", sessionId);
		__loc__Message.FinalizeMessage();
		// The reply is deserialised into an OlympiaUserSession and then cast from object.
		this.ClientChannel.Dispatch(__loc__Message);System.Object tempVar_Result = (System.Object)__loc__Message.Read("Result", typeof(OlympiaUserSession), StreamingFormat.Standard);
		__loc_Result = (OlympiaUserSession)tempVar_Result;
		return __loc_Result; } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void TouchSession(string sessionId)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "TouchSession");
__loc__Message.WriteAnsiString("sessionId", sessionId);
		__loc__Message.FinalizeMessage();
		// Nothing is read back here; the method completes as soon as Dispatch returns without
		// throwing.
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void UpdateSession(string sessionId, BranoMex.SDK.Types.Binary sessionData)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "UpdateSession");
__loc__Message.WriteAnsiString("sessionId", sessionId);
__loc__Message.Write("sessionData", sessionData, typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Standard);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual bool DeleteSession(string sessionId)	{
		IMessage __loc__Message = ___GetMessage();
		bool __loc_Result; try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "DeleteSession");
__loc__Message.WriteAnsiString("sessionId", sessionId);
		__loc__Message.FinalizeMessage();
		// The boolean reply is passed straight through to the caller.
		this.ClientChannel.Dispatch(__loc__Message); __loc_Result = __loc__Message.ReadBoolean("Result");
		return __loc_Result; } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void ClearSessions(string applicationId)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "ClearSessions");
__loc__Message.WriteAnsiString("applicationId", applicationId);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual int GetSessionCount(string applicationId)	{
		IMessage __loc__Message = ___GetMessage();
		int __loc_Result; try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "GetSessionCount");
__loc__Message.WriteAnsiString("applicationId", applicationId);
		__loc__Message.FinalizeMessage();
		// Integer replies are read with ReadInt32 under the name "Result".
		this.ClientChannel.Dispatch(__loc__Message); __loc_Result = __loc__Message.ReadInt32("Result");
		return __loc_Result; } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual System.Guid[] GetAllSessions(string applicationId)	{
		IMessage __loc__Message = ___GetMessage();
		System.Guid[] __loc_Result; try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "GetAllSessions");
__loc__Message.WriteAnsiString("applicationId", applicationId);
		__loc__Message.FinalizeMessage();
		// The Guid array reply uses the generic Read with the array type, and is cast the same way
		// as single objects.
		this.ClientChannel.Dispatch(__loc__Message);System.Object tempVar_Result = (System.Object)__loc__Message.Read("Result", typeof(System.Guid[]), StreamingFormat.Standard);
		__loc_Result = (System.Guid[])tempVar_Result;
		return __loc_Result; } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual int GetTimeout()	{
		IMessage __loc__Message = ___GetMessage();
		int __loc_Result; try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "GetTimeout");
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message); __loc_Result = __loc__Message.ReadInt32("Result");
		return __loc_Result; } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void SetTimeout(int value)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "SetTimeout");
// The integer argument is written with WriteInt32 under the wire name "value".
__loc__Message.WriteInt32("value", value);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void RegisterForSessionEvents(string applicationId)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "RegisterForSessionEvents");
__loc__Message.WriteAnsiString("applicationId", applicationId);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void StoreMessage(string sourceId, BranoMex.SDK.Types.Binary message)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "StoreMessage");
__loc__Message.WriteAnsiString("sourceId", sourceId);
// The argument named message is the user payload and is unrelated to the request object
// __loc__Message.
__loc__Message.Write("message", message, typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Standard);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void StoreMessageEx(string sourceId, System.Guid[] destinationId, BranoMex.SDK.Types.Binary data)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "StoreMessageEx");
__loc__Message.WriteAnsiString("sourceId", sourceId);
// The Guid array is written with the generic Write, followed by the payload; every parameter has
// its own name.
__loc__Message.Write("destinationId", destinationId, typeof(System.Guid[]), StreamingFormat.Standard);
__loc__Message.Write("data", data, typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Standard);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void RemoveEventMessage(string sessionId, System.Guid[] eventId)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "RemoveEventMessage");
__loc__Message.WriteAnsiString("sessionId", sessionId);
__loc__Message.Write("eventId", eventId, typeof(System.Guid[]), StreamingFormat.Standard);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual int GetMessages(string sessionId, out BranoMex.SDK.Types.Binary messages)	{
		IMessage __loc__Message = ___GetMessage();
		int __loc_Result; try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "GetMessages");
__loc__Message.WriteAnsiString("sessionId", sessionId);
		__loc__Message.FinalizeMessage();
		// The integer result is read first, and the out parameter is filled from the reply below.
		// If either read throws, the exception propagates and the caller receives no value.
		this.ClientChannel.Dispatch(__loc__Message); __loc_Result = __loc__Message.ReadInt32("Result");
// The out payload is read from the reply under the name "messages".
messages = (BranoMex.SDK.Types.Binary)__loc__Message.Read("messages", typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Standard);
		return __loc_Result; } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void GetMessagesEx(string sessionId, out System.Guid[] eventId, out BranoMex.SDK.Types.Binary[] eventData)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "GetMessagesEx");
__loc__Message.WriteAnsiString("sessionId", sessionId);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
// Both out arrays come from the reply under their own names. If the first read throws, eventData
// is never read.
eventId = (System.Guid[])__loc__Message.Read("eventId", typeof(System.Guid[]), StreamingFormat.Standard);
eventData = (BranoMex.SDK.Types.Binary[])__loc__Message.Read("eventData", typeof(BranoMex.SDK.Types.Binary[]), StreamingFormat.Standard);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void RegisterActiveEvents(System.Guid[] users)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "RegisterActiveEvents");
__loc__Message.Write("users", users, typeof(System.Guid[]), StreamingFormat.Standard);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void UnregisterActiveEvents(System.Guid[] users)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "UnregisterActiveEvents");
__loc__Message.Write("users", users, typeof(System.Guid[]), StreamingFormat.Standard);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void RegisterEventSubscription(string sessionId, string subscriptionId)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "RegisterEventSubscription");
__loc__Message.WriteAnsiString("sessionId", sessionId);
__loc__Message.WriteAnsiString("subscriptionId", subscriptionId);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void UnregisterEventSubscription(string sessionId, string subscriptionId)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "UnregisterEventSubscription");
__loc__Message.WriteAnsiString("sessionId", sessionId);
__loc__Message.WriteAnsiString("subscriptionId", subscriptionId);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual string[] GetEventSubscriptions(string sessionId)	{
		IMessage __loc__Message = ___GetMessage();
		string[] __loc_Result; try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "GetEventSubscriptions");
__loc__Message.WriteAnsiString("sessionId", sessionId);
		__loc__Message.FinalizeMessage();
		// String arrays are read in NCS format, unlike the Standard format used elsewhere; the
		// format must match what the server writes for this reply.
		this.ClientChannel.Dispatch(__loc__Message);System.Object tempVar_Result = (System.Object)__loc__Message.Read("Result", typeof(System.String[]), StreamingFormat.NCS);
		__loc_Result = (string[])tempVar_Result;
		return __loc_Result; } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual string[] GetEventSubscribers(string subscriptionId)	{
		IMessage __loc__Message = ___GetMessage();
		string[] __loc_Result; try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "GetEventSubscribers");
__loc__Message.WriteAnsiString("subscriptionId", subscriptionId);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);System.Object tempVar_Result = (System.Object)__loc__Message.Read("Result", typeof(System.String[]), StreamingFormat.NCS);
		__loc_Result = (string[])tempVar_Result;
		return __loc_Result; } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual bool CheckEventSubscription(string sessionId, string subscriptionId)	{
		IMessage __loc__Message = ___GetMessage();
		bool __loc_Result; try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "CheckEventSubscription");
__loc__Message.WriteAnsiString("sessionId", sessionId);
__loc__Message.WriteAnsiString("subscriptionId", subscriptionId);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message); __loc_Result = __loc__Message.ReadBoolean("Result");
		return __loc_Result; } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void Login(string username, string password)	{
		IMessage __loc__Message = ___GetMessage();
		try { 
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "Login");
// Credentials are written with WriteUtf8String, whereas every other string parameter here uses
// WriteAnsiString.
__loc__Message.WriteUtf8String("username", username);
__loc__Message.WriteUtf8String("password", password);
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
	
	public virtual void Logout()	{
		IMessage __loc__Message = ___GetMessage();
		try { 
// Logout sends an empty request, and nothing is read back from the reply.
__loc__Message.InitializeRequestMessage(this.ClientChannel as IChannel, "NewLibrary", ActiveInterfaceName, "Logout");
		__loc__Message.FinalizeMessage();
		this.ClientChannel.Dispatch(__loc__Message);
	 } finally { ___ClearMessage(__loc__Message); }  //Client
	}
}}
