/*
 * Client side of a remote data service: DataAbstractService_Proxy turns each IDataAbstractService
 * call into a request message, dispatches it over its client channel and reads the typed reply.
 * DataChangeNotification_EventSinkInvoker unpacks an incoming OnDataTableChanged event and hands
 * it to the registered handlers. Every proxy method runs the same sequence: take a message,
 * initialize it with the fixed "DataAbstract4" name, the active interface name and the method
 * name, write the arguments, finalize, dispatch, read "Result" and any out values, then clear the
 * message in a finally block. CoDataAbstractService builds proxies and returns them as the
 * interface.
 */
namespace BranoMex.DataAbstract.Server {
  using System;
  using System.Reflection;
  using BranoMex.SDK;
  using BranoMex.SDK.Types;

  /// <summary>
  /// Receives OnDataTableChanged event messages from the channel and fans each one out to every
  /// handler in the supplied handler list.
  /// </summary>
  [System.Reflection.Obfuscation(Exclude=true)]
  public class DataChangeNotification_EventSinkInvoker : BranoMex.SDK.EventSinkInvoker {

    /// <summary>
    /// Reads aTableName and aDelta from the event message by field name, then calls
    /// OnDataTableChanged on each handler in index order with the same two values.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude=true)]
    public static void Invoke_OnDataTableChanged(BranoMex.SDK.IROEventSinkHandlers ___handlers, BranoMex.SDK.IMessage ___message) {
      using (BranoMex.SDK.ObjectDisposer __disposer = new BranoMex.SDK.ObjectDisposer()) {
        String aTableName;
        aTableName = ___message.ReadUtf8String("aTableName");
        BranoMex.SDK.Types.Binary aDelta;
        // The delta is read with the default streaming format and cast to Binary; a payload of
        // another type makes the cast throw before any handler runs.
        aDelta = (BranoMex.SDK.Types.Binary) ___message.Read("aDelta", typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default);
        // Registering aDelta with the disposer ties it to the using block, which closes only after
        // the last handler has returned, so every handler sees the same instance.
        __disposer.Add(aDelta);
        int ___h = 0;
        // With 3 handlers ___c is 2 and the loop calls indexes 0, 1 and 2, stopping when ___h
        // reaches 3; with none ___c is -1, the guard fails and no handler is called.
        int ___c = ___handlers.Count - 1;
        if (___h <= ___c) do {
          ((IDataChangeNotification)___handlers[___h]).OnDataTableChanged(aTableName, aDelta);
          // Each handler is cast to IDataChangeNotification, so a registered handler of any other
          // type throws InvalidCastException and the later handlers are skipped.
          ___h = ___h + 1;
        } while (___h != (___c + 1));
        
      }
    }
  }

  /// <summary>
  /// Typed client for DataAbstractService; every method is virtual and builds a fresh request for
  /// one remote operation.
  /// </summary>
  public class DataAbstractService_Proxy : BranoMex.SDK.Proxy, IDataAbstractService {

    /// <summary>
    /// The constructors forward unchanged to the base proxy, which supplies ClientChannel,
    /// ActiveInterfaceName and the message helpers used below.
    /// </summary>
    public DataAbstractService_Proxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel) : base(aMessage, aClientChannel) {
    }
    
    /// <summary>
    /// Overloads taking anInterfaceName pass it to the base, which is where ActiveInterfaceName
    /// comes from for the requests.
    /// </summary>
    public DataAbstractService_Proxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel, String anInterfaceName) : base(aMessage, aClientChannel, anInterfaceName) {
    }
    
    public DataAbstractService_Proxy(BranoMex.SDK.IRemoteService aRemoteService) : base(aRemoteService) {
    }
    
    public DataAbstractService_Proxy(BranoMex.SDK.IRemoteService aRemoteService, String anInterfaceName) : base(aRemoteService, anInterfaceName) {
    }
    
    public DataAbstractService_Proxy(System.Uri anUri) : base(anUri) {
    }
    
    public DataAbstractService_Proxy(String aUrl) : base(aUrl) {
    }
    
    #region Introspection
    
    /// <summary>
    /// Fixed name reported by the proxy; requests are addressed with ActiveInterfaceName instead,
    /// which the base may set from a constructor argument.
    /// </summary>
    public override String InterfaceName {
      get { 
        return "DataAbstractService";
      }
    }
    #endregion
    
    /// <summary>
    /// Sends aFilter as a UTF-8 string and returns the UTF-8 "Result" string from the reply.
    /// </summary>
    public virtual String GetSchema(String aFilter) {
      // The message comes from the base and is handed back through ___ClearMessage in the finally
      // block, so it is cleared even when writing, dispatch or reading throws.
      IMessage __msg = ___GetMessage();
      try {
        // If ClientChannel does not implement IChannel, the as cast passes null here.
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "GetSchema");
        __msg.WriteUtf8String("aFilter", aFilter);
        __msg.FinalizeMessage();
        // Dispatch fills the same message with the reply, which is why the result is read from
        // __msg afterwards.
        ClientChannel.Dispatch(__msg);
        String __result;
        __result = __msg.ReadUtf8String("Result");
        return __result;
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// Sends the table names and their TableRequestInfo entries as two separate arrays and returns
    /// the reply "Result" as Binary.
    /// </summary>
    public virtual BranoMex.SDK.Types.Binary GetData(String[] aTableNameArray, TableRequestInfo[] aTableRequestInfoArray) {
      IMessage __msg = ___GetMessage();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "GetData");
        // The table names are streamed in UTF-8 string format, unlike the request-info array,
        // which uses the default format.
        __msg.Write("aTableNameArray", aTableNameArray, typeof(String[]), StreamingFormat.Utf8String);
        __msg.Write("aTableRequestInfoArray", aTableRequestInfoArray, typeof(TableRequestInfo[]), StreamingFormat.Default);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
        BranoMex.SDK.Types.Binary __result;
        __result = (BranoMex.SDK.Types.Binary) __msg.Read("Result", typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Default);
        return __result;
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// Sends one Binary delta and returns the Binary "Result" from the reply.
    /// </summary>
    public virtual BranoMex.SDK.Types.Binary UpdateData(BranoMex.SDK.Types.Binary aDelta) {
      IMessage __msg = ___GetMessage();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "UpdateData");
        __msg.Write("aDelta", aDelta, typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Default);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
        BranoMex.SDK.Types.Binary __result;
        __result = (BranoMex.SDK.Types.Binary) __msg.Read("Result", typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Default);
        return __result;
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// Sends a command name plus a parameter array and returns the reply "Result" as a 32-bit
    /// integer.
    /// </summary>
    public virtual int ExecuteCommand(String aCommandName, DataParameter[] aParameterArray) {
      IMessage __msg = ___GetMessage();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "ExecuteCommand");
        __msg.WriteUtf8String("aCommandName", aCommandName);
        __msg.Write("aParameterArray", aParameterArray, typeof(DataParameter[]), StreamingFormat.Default);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
        int __result;
        __result = __msg.ReadInt32("Result");
        return __result;
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// Like ExecuteCommand, but the reply also carries aOutputParameters, which is read after
    /// "Result" and assigned to the out argument.
    /// </summary>
    public virtual int ExecuteCommandEx(String aCommandName, DataParameter[] aInputParameters, out DataParameter[] aOutputParameters) {
      IMessage __msg = ___GetMessage();
      // Called on the message before the try block, ahead of InitializeRequestMessage.
      __msg.CheckForOutputParameters();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "ExecuteCommandEx");
        __msg.WriteUtf8String("aCommandName", aCommandName);
        __msg.Write("aInputParameters", aInputParameters, typeof(DataParameter[]), StreamingFormat.Default);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
        int __result;
        __result = __msg.ReadInt32("Result");
        // If any step before this line throws, the exception leaves the method and
        // aOutputParameters is never assigned.
        aOutputParameters = (DataParameter[]) __msg.Read("aOutputParameters", typeof(DataParameter[]), StreamingFormat.Default);
        return __result;
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// Sends the table-name array in UTF-8 string format and returns the UTF-8 "Result" string.
    /// </summary>
    public virtual String GetTableSchema(String[] aTableNameArray) {
      IMessage __msg = ___GetMessage();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "GetTableSchema");
        __msg.Write("aTableNameArray", aTableNameArray, typeof(String[]), StreamingFormat.Utf8String);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
        String __result;
        __result = __msg.ReadUtf8String("Result");
        return __result;
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// Same shape as GetTableSchema, but the array written is aCommandNameArray.
    /// </summary>
    public virtual String GetCommandSchema(String[] aCommandNameArray) {
      IMessage __msg = ___GetMessage();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "GetCommandSchema");
        __msg.Write("aCommandNameArray", aCommandNameArray, typeof(String[]), StreamingFormat.Utf8String);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
        String __result;
        __result = __msg.ReadUtf8String("Result");
        return __result;
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// Sends the SQL text, the include-schema flag and the record limit as three typed fields, and
    /// returns the reply "Result" as Binary.
    /// </summary>
    public virtual BranoMex.SDK.Types.Binary SQLGetData(String aSQLText, bool aIncludeSchema, int aMaxRecords) {
      IMessage __msg = ___GetMessage();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "SQLGetData");
        __msg.WriteUtf8String("aSQLText", aSQLText);
        __msg.WriteBoolean("aIncludeSchema", aIncludeSchema);
        __msg.WriteInt32("aMaxRecords", aMaxRecords);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
        BranoMex.SDK.Types.Binary __result;
        __result = (BranoMex.SDK.Types.Binary) __msg.Read("Result", typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Default);
        return __result;
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// Same request as SQLGetData with a fourth field, aDynamicWhereXML.
    /// </summary>
    public virtual BranoMex.SDK.Types.Binary SQLGetDataEx(String aSQLText, bool aIncludeSchema, int aMaxRecords, String aDynamicWhereXML) {
      IMessage __msg = ___GetMessage();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "SQLGetDataEx");
        __msg.WriteUtf8String("aSQLText", aSQLText);
        __msg.WriteBoolean("aIncludeSchema", aIncludeSchema);
        __msg.WriteInt32("aMaxRecords", aMaxRecords);
        // The XML is written as a wide string while aSQLText above is written as UTF-8.
        __msg.WriteWideString("aDynamicWhereXML", aDynamicWhereXML);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
        BranoMex.SDK.Types.Binary __result;
        __result = (BranoMex.SDK.Types.Binary) __msg.Read("Result", typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Default);
        return __result;
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// Sends only the SQL text and returns the reply "Result" as a 32-bit integer.
    /// </summary>
    public virtual int SQLExecuteCommand(String aSQLText) {
      IMessage __msg = ___GetMessage();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "SQLExecuteCommand");
        __msg.WriteUtf8String("aSQLText", aSQLText);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
        int __result;
        __result = __msg.ReadInt32("Result");
        return __result;
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// As SQLExecuteCommand, with aDynamicWhereXML added as a wide string.
    /// </summary>
    public virtual int SQLExecuteCommandEx(String aSQLText, String aDynamicWhereXML) {
      IMessage __msg = ___GetMessage();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "SQLExecuteCommandEx");
        __msg.WriteUtf8String("aSQLText", aSQLText);
        __msg.WriteWideString("aDynamicWhereXML", aDynamicWhereXML);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
        int __result;
        __result = __msg.ReadInt32("Result");
        return __result;
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// DatasetNames is sent as one UTF-8 string rather than an array, and the UTF-8 "Result" string
    /// is returned.
    /// </summary>
    public virtual String GetDatasetScripts(String DatasetNames) {
      IMessage __msg = ___GetMessage();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "GetDatasetScripts");
        __msg.WriteUtf8String("DatasetNames", DatasetNames);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
        String __result;
        __result = __msg.ReadUtf8String("Result");
        return __result;
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// Sends the table name and reads nothing back; the change events themselves arrive through the
    /// event sink invoker.
    /// </summary>
    public virtual void RegisterForDataChangeNotification(String aTableName) {
      IMessage __msg = ___GetMessage();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "RegisterForDataChangeNotification");
        __msg.WriteUtf8String("aTableName", aTableName);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
    
    /// <summary>
    /// Same request shape as RegisterForDataChangeNotification, under the name
    /// UnregisterForDataChangeNotification.
    /// </summary>
    public virtual void UnregisterForDataChangeNotification(String aTableName) {
      IMessage __msg = ___GetMessage();
      try {
        __msg.InitializeRequestMessage(ClientChannel as IChannel, "DataAbstract4", ActiveInterfaceName, "UnregisterForDataChangeNotification");
        __msg.WriteUtf8String("aTableName", aTableName);
        __msg.FinalizeMessage();
        ClientChannel.Dispatch(__msg);
      }
      finally {
        ___ClearMessage(__msg);
      }
    }
  }

  #region Class Factories
  /// <summary>
  /// Each Create overload calls the proxy constructor with the same arguments; the two overloads
  /// that take an interface name are not exposed here.
  /// </summary>
  public static class CoDataAbstractService {
  
    public static IDataAbstractService Create(BranoMex.SDK.IMessage message, BranoMex.SDK.IClientChannel clientChannel) {
      // The as cast cannot yield null here because DataAbstractService_Proxy implements
      // IDataAbstractService.
      return new DataAbstractService_Proxy(message, clientChannel) as IDataAbstractService;
    }

    public static IDataAbstractService Create(BranoMex.SDK.IRemoteService remoteService) {
      return new DataAbstractService_Proxy(remoteService) as IDataAbstractService;
    }

    public static IDataAbstractService Create(System.Uri uri) {
      return new DataAbstractService_Proxy(uri) as IDataAbstractService;
    }

    public static IDataAbstractService Create(String url) {
      return new DataAbstractService_Proxy(url) as IDataAbstractService;
    }
  
  }
  #endregion  

}
