namespace BranoMex.SDK.Server
{
	#region Async Proxy Implementation
	#pragma warning disable 1591

	/// <summary>
	/// Interface for the Async Proxy class
	/// </summary>
	public partial interface IOlympiaSessionManager_Async : BranoMex.SDK.IROService_Async
	{
		/// <summary>
		/// Each Begin call must be completed by the matching End call with the IAsyncResult it
		/// returned. The reply is read and cleared only there.
		/// </summary>
		System.IAsyncResult BeginReadConfiguration(System.AsyncCallback __Callback, object __UserData);

		/// <summary>
		/// Returns the configuration read from the reply.
		/// </summary>
		OlympiaSessionManagerConfiguration EndReadConfiguration(System.IAsyncResult __AsyncResult);

		System.IAsyncResult BeginUpdateConfiguration(OlympiaSessionManagerConfiguration Configuration, System.AsyncCallback __Callback, object __UserData);

		void EndUpdateConfiguration(System.IAsyncResult __AsyncResult);

		/// <summary>
		/// SessionID, ApplicationID and SessionData are written in that order.
		/// </summary>
		System.IAsyncResult BeginCreateSession(string SessionID, string ApplicationID, BranoMex.SDK.Types.Binary SessionData, System.AsyncCallback __Callback, object __UserData);

		/// <summary>
		/// The result flag is read from the reply of CreateSession.
		/// </summary>
		bool EndCreateSession(System.IAsyncResult __AsyncResult);

		System.IAsyncResult BeginReadSession(string SessionID, System.AsyncCallback __Callback, object __UserData);

		/// <summary>
		/// Returns the session as deserialized from the reply.
		/// </summary>
		OlympiaUserSession EndReadSession(System.IAsyncResult __AsyncResult);

		System.IAsyncResult BeginCheckSession(string SessionID, System.AsyncCallback __Callback, object __UserData);

		/// <summary>
		/// The result flag comes from the service reply.
		/// </summary>
		bool EndCheckSession(System.IAsyncResult __AsyncResult);

		System.IAsyncResult BeginUpdateSession(string SessionID, BranoMex.SDK.Types.Binary SessionData, System.AsyncCallback __Callback, object __UserData);

		void EndUpdateSession(System.IAsyncResult __AsyncResult);

		System.IAsyncResult BeginDeleteSession(string SessionID, System.AsyncCallback __Callback, object __UserData);

		/// <summary>
		/// The result flag comes from the service reply of DeleteSession.
		/// </summary>
		bool EndDeleteSession(System.IAsyncResult __AsyncResult);

		System.IAsyncResult BeginClearSessions(string ApplicationID, System.AsyncCallback __Callback, object __UserData);

		void EndClearSessions(System.IAsyncResult __AsyncResult);

		System.IAsyncResult BeginGetSessionCount(string ApplicationID, System.AsyncCallback __Callback, object __UserData);

		/// <summary>
		/// Returns the count the service reported for the ApplicationID passed to Begin.
		/// </summary>
		int EndGetSessionCount(System.IAsyncResult __AsyncResult);

		System.IAsyncResult BeginGetAllSessions(string ApplicationID, System.AsyncCallback __Callback, object __UserData);

		/// <summary>
		/// Sessions are returned as Guid values, although the Begin methods take session IDs as
		/// strings.
		/// </summary>
		System.Guid[] EndGetAllSessions(System.IAsyncResult __AsyncResult);

		System.IAsyncResult BeginStoreMessage(string SourceSessionID, BranoMex.SDK.Types.Binary MessageData, System.AsyncCallback __Callback, object __UserData);

		void EndStoreMessage(System.IAsyncResult __AsyncResult);

		System.IAsyncResult BeginGetMessages(string SessionID, System.AsyncCallback __Callback, object __UserData);

		/// <summary>
		/// Besides the int result, the message data arrives through the out parameter.
		/// </summary>
		int EndGetMessages(System.IAsyncResult __AsyncResult, out BranoMex.SDK.Types.Binary MessageData);

		System.IAsyncResult BeginGetTimeout(System.AsyncCallback __Callback, object __UserData);

		int EndGetTimeout(System.IAsyncResult __AsyncResult);

		/// <summary>
		/// The timeout is sent as a plain Int32 under the name "value".
		/// </summary>
		System.IAsyncResult BeginSetTimeout(int value, System.AsyncCallback __Callback, object __UserData);

		void EndSetTimeout(System.IAsyncResult __AsyncResult);

		System.IAsyncResult BeginRegisterForSessionEvents(string aApplicationID, System.AsyncCallback __Callback, object __UserData);

		/// <summary>
		/// Ends the registration call. It returns no data.
		/// </summary>
		void EndRegisterForSessionEvents(System.IAsyncResult __AsyncResult);
	}

	/// <summary>
	/// Async Proxy class for the OlympiaSessionManager Service
	/// </summary>
	public class OlympiaSessionManager_AsyncProxy : BranoMex.SDK.AsyncProxy, IOlympiaSessionManager_Async
	{

		/// <summary>
		/// Constructor for the OlympiaSessionManager_AsyncProxy Class
		/// </summary>
		/// <param name="aMessage">The message to use</param>
		/// <param name="aClientChannel">The channel to use</param>
		public OlympiaSessionManager_AsyncProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel) : base(aMessage, aClientChannel) {
		}

		/// <summary>
		/// Constructor for the OlympiaSessionManager_Proxy Class
		/// </summary>
		/// <param name="aMessage">The message to use</param>
		/// <param name="aClientChannel">The channel to use</param>
		public OlympiaSessionManager_AsyncProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel, string aOverrideInterfaceName) : base(aMessage, aClientChannel, aOverrideInterfaceName) {
		}

		/// <summary>
		/// Constructor for the OlympiaSessionManager_Proxy Class
		/// </summary>
		/// <param name="aRemoteService">The remote service to use</param>
		public OlympiaSessionManager_AsyncProxy(BranoMex.SDK.IRemoteService aRemoteService) : base(aRemoteService) {
		}

		/// <summary>
		/// Constructor for the OlympiaSessionManager_Proxy Class
		/// </summary>
		/// <param name="aRemoteService">The remote service to use</param>
		public OlympiaSessionManager_AsyncProxy(BranoMex.SDK.IRemoteService aRemoteService, string aOverrideInterfaceName) : base(aRemoteService, aOverrideInterfaceName) {
		}

		/// <summary>
		/// Returns the Service Name ("OlympiaSessionManager")
		/// </summary>
		/// <returns>The service name substituted by the code generator</returns>
		protected override System.String __GetInterfaceName() {
			// This is the default interface name. The constructors taking aOverrideInterfaceName
			// let __GetActiveInterfaceName return another name.
			return "OlympiaSessionManager";
		}

		/// <summary>
		/// BeginReadConfiguration Asynchronous Method Proxy
		/// </summary>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginReadConfiguration(System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			// Every request is built in the same order: initialize with library "ROOlympia", the
			// interface and the method name, then write the parameters, then finalize, then
			// dispatch. Writing after FinalizeMessage or skipping it would send an incomplete
			// request.
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "ReadConfiguration");
			__Message.FinalizeMessage();
			// The message goes out asynchronously. __Callback fires when the reply is ready, and
			// __UserData rides along on the returned IAsyncResult.
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndReadConfiguration Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual BranoMex.SDK.Server.OlympiaSessionManagerConfiguration EndReadConfiguration(System.IAsyncResult __AsyncResult) {
			// The IAsyncResult must come from this proxy's Begin call. Any other implementation
			// fails the cast with InvalidCastException.
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			// The reply value is read under the name "Result" and cast to the declared type. The
			// name must match what the service writes.
			BranoMex.SDK.Server.OlympiaSessionManagerConfiguration __Result = (BranoMex.SDK.Server.OlympiaSessionManagerConfiguration)__Message.Read("Result", typeof(BranoMex.SDK.Server.OlympiaSessionManagerConfiguration), BranoMex.SDK.StreamingFormat.Default);
			// Clearing after the read leaves the message empty for reuse. The value is already
			// held in a local.
			__Message.Clear();
			return __Result;
		}

		/// <summary>
		/// BeginUpdateConfiguration Asynchronous Method Proxy
		/// </summary>
		/// <param name="Configuration">The value to write to the message</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginUpdateConfiguration(BranoMex.SDK.Server.OlympiaSessionManagerConfiguration Configuration, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "UpdateConfiguration");
			// The configuration is serialized with the default streaming format under the name
			// "Configuration".
			__Message.Write("Configuration", Configuration, typeof(BranoMex.SDK.Server.OlympiaSessionManagerConfiguration), BranoMex.SDK.StreamingFormat.Default);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndUpdateConfiguration Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual void EndUpdateConfiguration(System.IAsyncResult __AsyncResult) {
			// A void call has nothing to read, but the message is still cleared so it is not left
			// holding the reply.
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			__Message.Clear();
		}

		/// <summary>
		/// BeginCreateSession Asynchronous Method Proxy
		/// </summary>
		/// <param name="SessionID">The value to write to the message</param>
		/// <param name="ApplicationID">The value to write to the message</param>
		/// <param name="SessionData">The value to write to the message</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginCreateSession(System.String SessionID, System.String ApplicationID, BranoMex.SDK.Types.Binary SessionData, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "CreateSession");
			// Strings go through WriteAnsiString. Parameter names and order must match the service
			// definition.
			__Message.WriteAnsiString("SessionID", SessionID);
			__Message.WriteAnsiString("ApplicationID", ApplicationID);
			// Binary data is written with the default streaming format.
			__Message.Write("SessionData", SessionData, typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndCreateSession Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual System.Boolean EndCreateSession(System.IAsyncResult __AsyncResult) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			// Read with ReadBoolean under "Result", matching the service's boolean result.
			System.Boolean __Result = (System.Boolean)__Message.ReadBoolean("Result");
			__Message.Clear();
			return __Result;
		}

		/// <summary>
		/// BeginReadSession Asynchronous Method Proxy
		/// </summary>
		/// <param name="SessionID">The value to write to the message</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginReadSession(System.String SessionID, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "ReadSession");
			__Message.WriteAnsiString("SessionID", SessionID);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndReadSession Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual BranoMex.SDK.Server.OlympiaUserSession EndReadSession(System.IAsyncResult __AsyncResult) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			// The session is deserialized under "Result" and cast to OlympiaUserSession.
			BranoMex.SDK.Server.OlympiaUserSession __Result = (BranoMex.SDK.Server.OlympiaUserSession)__Message.Read("Result", typeof(BranoMex.SDK.Server.OlympiaUserSession), BranoMex.SDK.StreamingFormat.Default);
			__Message.Clear();
			return __Result;
		}

		/// <summary>
		/// BeginCheckSession Asynchronous Method Proxy
		/// </summary>
		/// <param name="SessionID">The value to write to the message</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginCheckSession(System.String SessionID, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "CheckSession");
			__Message.WriteAnsiString("SessionID", SessionID);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndCheckSession Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual System.Boolean EndCheckSession(System.IAsyncResult __AsyncResult) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			System.Boolean __Result = (System.Boolean)__Message.ReadBoolean("Result");
			__Message.Clear();
			return __Result;
		}

		/// <summary>
		/// BeginUpdateSession Asynchronous Method Proxy
		/// </summary>
		/// <param name="SessionID">The value to write to the message</param>
		/// <param name="SessionData">The value to write to the message</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginUpdateSession(System.String SessionID, BranoMex.SDK.Types.Binary SessionData, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "UpdateSession");
			__Message.WriteAnsiString("SessionID", SessionID);
			// The session ID is written before the data, matching the service definition.
			__Message.Write("SessionData", SessionData, typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndUpdateSession Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual void EndUpdateSession(System.IAsyncResult __AsyncResult) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			// Cleared even though UpdateSession returns nothing.
			__Message.Clear();
		}

		/// <summary>
		/// BeginDeleteSession Asynchronous Method Proxy
		/// </summary>
		/// <param name="SessionID">The value to write to the message</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginDeleteSession(System.String SessionID, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "DeleteSession");
			__Message.WriteAnsiString("SessionID", SessionID);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndDeleteSession Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual System.Boolean EndDeleteSession(System.IAsyncResult __AsyncResult) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			System.Boolean __Result = (System.Boolean)__Message.ReadBoolean("Result");
			__Message.Clear();
			return __Result;
		}

		/// <summary>
		/// BeginClearSessions Asynchronous Method Proxy
		/// </summary>
		/// <param name="ApplicationID">The value to write to the message</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginClearSessions(System.String ApplicationID, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "ClearSessions");
			// ClearSessions is scoped by ApplicationID.
			__Message.WriteAnsiString("ApplicationID", ApplicationID);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndClearSessions Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual void EndClearSessions(System.IAsyncResult __AsyncResult) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			__Message.Clear();
		}

		/// <summary>
		/// BeginGetSessionCount Asynchronous Method Proxy
		/// </summary>
		/// <param name="ApplicationID">The value to write to the message</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginGetSessionCount(System.String ApplicationID, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "GetSessionCount");
			__Message.WriteAnsiString("ApplicationID", ApplicationID);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndGetSessionCount Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual System.Int32 EndGetSessionCount(System.IAsyncResult __AsyncResult) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			// The count is read as Int32 under "Result".
			System.Int32 __Result = (System.Int32)__Message.ReadInt32("Result");
			__Message.Clear();
			return __Result;
		}

		/// <summary>
		/// BeginGetAllSessions Asynchronous Method Proxy
		/// </summary>
		/// <param name="ApplicationID">The value to write to the message</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginGetAllSessions(System.String ApplicationID, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "GetAllSessions");
			__Message.WriteAnsiString("ApplicationID", ApplicationID);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndGetAllSessions Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual System.Guid[] EndGetAllSessions(System.IAsyncResult __AsyncResult) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			// The session list is deserialized as a Guid array.
			System.Guid[] __Result = (System.Guid[])__Message.Read("Result", typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default);
			__Message.Clear();
			return __Result;
		}

		/// <summary>
		/// BeginStoreMessage Asynchronous Method Proxy
		/// </summary>
		/// <param name="SourceSessionID">The value to write to the message</param>
		/// <param name="MessageData">The value to write to the message</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginStoreMessage(System.String SourceSessionID, BranoMex.SDK.Types.Binary MessageData, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "StoreMessage");
			__Message.WriteAnsiString("SourceSessionID", SourceSessionID);
			// MessageData is written as Binary after the source session ID.
			__Message.Write("MessageData", MessageData, typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndStoreMessage Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual void EndStoreMessage(System.IAsyncResult __AsyncResult) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			__Message.Clear();
		}

		/// <summary>
		/// BeginGetMessages Asynchronous Method Proxy
		/// </summary>
		/// <param name="SessionID">The value to write to the message</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginGetMessages(System.String SessionID, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "GetMessages");
			__Message.WriteAnsiString("SessionID", SessionID);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndGetMessages Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <param name="MessageData">Method argument converted to an out parameter</param>
		/// <returns></returns>
		public virtual System.Int32 EndGetMessages(System.IAsyncResult __AsyncResult, out BranoMex.SDK.Types.Binary MessageData) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			// "Result" is read before "MessageData". Both must be read before Clear discards the
			// reply.
			System.Int32 __Result = (System.Int32)__Message.ReadInt32("Result");
			// The out parameter is assigned on every path that returns, as C# requires.
			MessageData = (BranoMex.SDK.Types.Binary)__Message.Read("MessageData", typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default);
			__Message.Clear();
			return __Result;
		}

		/// <summary>
		/// BeginGetTimeout Asynchronous Method Proxy
		/// </summary>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginGetTimeout(System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "GetTimeout");
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndGetTimeout Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual System.Int32 EndGetTimeout(System.IAsyncResult __AsyncResult) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			// The timeout is read as Int32 under "Result".
			System.Int32 __Result = (System.Int32)__Message.ReadInt32("Result");
			__Message.Clear();
			return __Result;
		}

		/// <summary>
		/// BeginSetTimeout Asynchronous Method Proxy
		/// </summary>
		/// <param name="value">The value to write to the message as int</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginSetTimeout(int value, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "SetTimeout");
			// The parameter name on the wire is "value", matching the interface definition.
			__Message.WriteInt32("value", value);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndSetTimeout Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual void EndSetTimeout(System.IAsyncResult __AsyncResult) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			__Message.Clear();
		}

		/// <summary>
		/// BeginRegisterForSessionEvents Asynchronous Method Proxy
		/// </summary>
		/// <param name="aApplicationID">The value to write to the message</param>
		/// <param name="__Callback">A callback used to signify that the async method has completed</param>
		/// <param name="__UserData">Custom data that can be associated with the returned IAsyncResult object</param>
		/// <returns></returns>
		public virtual System.IAsyncResult BeginRegisterForSessionEvents(System.String aApplicationID, System.AsyncCallback __Callback, object __UserData) {
			BranoMex.SDK.IMessage __Message = this.__GetMessage();
			__Message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "RegisterForSessionEvents");
			// The name "aApplicationID" is written as it stands, since the service looks it up by
			// that exact name.
			__Message.WriteAnsiString("aApplicationID", aApplicationID);
			__Message.FinalizeMessage();
			return __ClientChannel.AsyncDispatch(__Message, __Callback, __UserData);
		}

		/// <summary>
		/// EndRegisterForSessionEvents Asynchronous Method Proxy
		/// </summary>
		/// <param name="__AsyncResult">The IAsyncResult returned by the Begin call</param>
		/// <returns></returns>
		public virtual void EndRegisterForSessionEvents(System.IAsyncResult __AsyncResult) {
			BranoMex.SDK.IMessage __Message = ((BranoMex.SDK.IClientAsyncResult)__AsyncResult).Message;
			// Cleared so the message holds no reply after registration completes.
			__Message.Clear();
		}
	}

	#pragma warning restore 1591
	#endregion
}
