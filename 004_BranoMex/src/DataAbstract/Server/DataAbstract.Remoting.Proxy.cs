namespace BranoMex.DataAbstract.Server {
  using System;
  using System.Runtime.CompilerServices;
  using BranoMex.SDK;
  using BranoMex.SDK.Types;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("BranoMex RODL Compiler (BranoMexCSharp.sdk)", "10.0.0.1623")]
  public class DataAbstractService_AsyncProxy : BranoMex.SDK.AsyncProxy, IDataAbstractService_Async
  {
    public DataAbstractService_AsyncProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel) : 
        base(aMessage, aClientChannel)
    {
    }
    
    public DataAbstractService_AsyncProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel, string anInterfaceName) : 
        base(aMessage, aClientChannel, anInterfaceName)
    {
    }
    
    public DataAbstractService_AsyncProxy(BranoMex.SDK.IRemoteService aRemoteService) : 
        base(aRemoteService)
    {
    }
    
    public DataAbstractService_AsyncProxy(BranoMex.SDK.IRemoteService aRemoteService, string anInterfaceName) : 
        base(aRemoteService, anInterfaceName)
    {
    }
    
    public DataAbstractService_AsyncProxy(Uri anUri) : 
        base(anUri)
    {
    }
    
    public DataAbstractService_AsyncProxy(string aUrl) : 
        base(aUrl)
    {
    }
    
    public override string InterfaceName {
      [System.Diagnostics.DebuggerStepThroughAttribute()]
      get {
        return "DataAbstractService";
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginGetSchema(string aFilter, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("GetSchema")));
        ___message.WriteUtf8String("aFilter", aFilter);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual string EndGetSchema(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
        string ___result = ___message.ReadUtf8String("Result");
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginGetData(string[] aTableNameArray, TableRequestInfo[] aTableRequestInfoArray, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("GetData")));
        ___message.Write("aTableNameArray", aTableNameArray, typeof(string[]), StreamingFormat.Utf8String);
        ___message.Write("aTableRequestInfoArray", aTableRequestInfoArray, typeof(TableRequestInfo[]), StreamingFormat.Default);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual BranoMex.SDK.Types.Binary EndGetData(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
        BranoMex.SDK.Types.Binary ___result = ((BranoMex.SDK.Types.Binary)(___message.Read("Result", typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Default)));
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginUpdateData(BranoMex.SDK.Types.Binary aDelta, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("UpdateData")));
        ___message.Write("aDelta", aDelta, typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Default);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual BranoMex.SDK.Types.Binary EndUpdateData(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
        BranoMex.SDK.Types.Binary ___result = ((BranoMex.SDK.Types.Binary)(___message.Read("Result", typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Default)));
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginExecuteCommand(string aCommandName, DataParameter[] aParameterArray, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("ExecuteCommand")));
        ___message.WriteUtf8String("aCommandName", aCommandName);
        ___message.Write("aParameterArray", aParameterArray, typeof(DataParameter[]), StreamingFormat.Default);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual int EndExecuteCommand(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
        int ___result = ___message.ReadInt32("Result");
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginExecuteCommandEx(string aCommandName, DataParameter[] aInputParameters, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("ExecuteCommandEx")));
        ___message.WriteUtf8String("aCommandName", aCommandName);
        ___message.Write("aInputParameters", aInputParameters, typeof(DataParameter[]), StreamingFormat.Default);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual int EndExecuteCommandEx(System.IAsyncResult ___asyncResult, out DataParameter[] aOutputParameters) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      ___message.CheckForOutputParameters();
      try {
        int ___result = ___message.ReadInt32("Result");
        aOutputParameters = ((DataParameter[])(___message.Read("aOutputParameters", typeof(DataParameter[]), StreamingFormat.Default)));
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginGetTableSchema(string[] aTableNameArray, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("GetTableSchema")));
        ___message.Write("aTableNameArray", aTableNameArray, typeof(string[]), StreamingFormat.Utf8String);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual string EndGetTableSchema(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
        string ___result = ___message.ReadUtf8String("Result");
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginGetCommandSchema(string[] aCommandNameArray, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("GetCommandSchema")));
        ___message.Write("aCommandNameArray", aCommandNameArray, typeof(string[]), StreamingFormat.Utf8String);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual string EndGetCommandSchema(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
        string ___result = ___message.ReadUtf8String("Result");
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginSQLGetData(string aSQLText, bool aIncludeSchema, int aMaxRecords, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("SQLGetData")));
        ___message.WriteUtf8String("aSQLText", aSQLText);
        ___message.WriteBoolean("aIncludeSchema", aIncludeSchema);
        ___message.WriteInt32("aMaxRecords", aMaxRecords);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual BranoMex.SDK.Types.Binary EndSQLGetData(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
        BranoMex.SDK.Types.Binary ___result = ((BranoMex.SDK.Types.Binary)(___message.Read("Result", typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Default)));
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginSQLGetDataEx(string aSQLText, bool aIncludeSchema, int aMaxRecords, string aDynamicWhereXML, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("SQLGetDataEx")));
        ___message.WriteUtf8String("aSQLText", aSQLText);
        ___message.WriteBoolean("aIncludeSchema", aIncludeSchema);
        ___message.WriteInt32("aMaxRecords", aMaxRecords);
        ___message.WriteWideString("aDynamicWhereXML", aDynamicWhereXML);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual BranoMex.SDK.Types.Binary EndSQLGetDataEx(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
        BranoMex.SDK.Types.Binary ___result = ((BranoMex.SDK.Types.Binary)(___message.Read("Result", typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Default)));
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginSQLExecuteCommand(string aSQLText, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("SQLExecuteCommand")));
        ___message.WriteUtf8String("aSQLText", aSQLText);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual int EndSQLExecuteCommand(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
        int ___result = ___message.ReadInt32("Result");
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginSQLExecuteCommandEx(string aSQLText, string aDynamicWhereXML, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("SQLExecuteCommandEx")));
        ___message.WriteUtf8String("aSQLText", aSQLText);
        ___message.WriteWideString("aDynamicWhereXML", aDynamicWhereXML);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual int EndSQLExecuteCommandEx(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
        int ___result = ___message.ReadInt32("Result");
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginGetDatasetScripts(string DatasetNames, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("GetDatasetScripts")));
        ___message.WriteUtf8String("DatasetNames", DatasetNames);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual string EndGetDatasetScripts(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
        string ___result = ___message.ReadUtf8String("Result");
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginRegisterForDataChangeNotification(string aTableName, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("RegisterForDataChangeNotification")));
        ___message.WriteUtf8String("aTableName", aTableName);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual void EndRegisterForDataChangeNotification(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginUnregisterForDataChangeNotification(string aTableName, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("UnregisterForDataChangeNotification")));
        ___message.WriteUtf8String("aTableName", aTableName);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual void EndUnregisterForDataChangeNotification(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
      }
      finally {
        ___ClearMessage(___message);
      }
    }
  }
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("BranoMex RODL Compiler (BranoMexCSharp.sdk)", "10.0.0.1623")]
  public static class CoDataAbstractServiceAsync
  {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static IDataAbstractService_Async Create(BranoMex.SDK.IMessage message, BranoMex.SDK.IClientChannel clientChannel) {
      return new DataAbstractService_AsyncProxy(message, clientChannel) as IDataAbstractService_Async;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static IDataAbstractService_Async Create(BranoMex.SDK.IRemoteService remoteService) {
      return new DataAbstractService_AsyncProxy(remoteService) as IDataAbstractService_Async;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static IDataAbstractService_Async Create(Uri uri) {
      return new DataAbstractService_AsyncProxy(uri) as IDataAbstractService_Async;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static IDataAbstractService_Async Create(string url) {
      return new DataAbstractService_AsyncProxy(url) as IDataAbstractService_Async;
    }
  }
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("BranoMex RODL Compiler (BranoMexCSharp.sdk)", "10.0.0.1623")]
  public class SimpleLoginService_Proxy : BaseLoginService_Proxy, ISimpleLoginService
  {
    public SimpleLoginService_Proxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel) : 
        base(aMessage, aClientChannel)
    {
    }
    
    public SimpleLoginService_Proxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel, string anInterfaceName) : 
        base(aMessage, aClientChannel, anInterfaceName)
    {
    }
    
    public SimpleLoginService_Proxy(BranoMex.SDK.IRemoteService aRemoteService) : 
        base(aRemoteService)
    {
    }
    
    public SimpleLoginService_Proxy(BranoMex.SDK.IRemoteService aRemoteService, string anInterfaceName) : 
        base(aRemoteService, anInterfaceName)
    {
    }
    
    public SimpleLoginService_Proxy(Uri anUri) : 
        base(anUri)
    {
    }
    
    public SimpleLoginService_Proxy(string aUrl) : 
        base(aUrl)
    {
    }
    
    public override string InterfaceName {
      [System.Diagnostics.DebuggerStepThroughAttribute()]
      get {
        return "SimpleLoginService";
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual bool Login(string aUserID, string aPassword, out UserInfo aUserInfo) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      ___message.CheckForOutputParameters();
      try {
        ___message.InitializeRequestMessage(ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), ActiveInterfaceName, ((string)("Login")));
        ___message.WriteUtf8String("aUserID", aUserID);
        ___message.WriteUtf8String("aPassword", aPassword);
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
        bool ___result = ___message.ReadBoolean("Result");
        aUserInfo = ((UserInfo)(___message.Read("aUserInfo", typeof(UserInfo), StreamingFormat.Default)));
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
  }
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("BranoMex RODL Compiler (BranoMexCSharp.sdk)", "10.0.0.1623")]
  public static class CoSimpleLoginService
  {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static ISimpleLoginService Create(BranoMex.SDK.IMessage message, BranoMex.SDK.IClientChannel clientChannel) {
      return new SimpleLoginService_Proxy(message, clientChannel) as ISimpleLoginService;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static ISimpleLoginService Create(BranoMex.SDK.IRemoteService remoteService) {
      return new SimpleLoginService_Proxy(remoteService) as ISimpleLoginService;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static ISimpleLoginService Create(Uri uri) {
      return new SimpleLoginService_Proxy(uri) as ISimpleLoginService;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static ISimpleLoginService Create(string url) {
      return new SimpleLoginService_Proxy(url) as ISimpleLoginService;
    }
  }
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("BranoMex RODL Compiler (BranoMexCSharp.sdk)", "10.0.0.1623")]
  public class SimpleLoginService_AsyncProxy : BaseLoginService_AsyncProxy, ISimpleLoginService_Async
  {
    public SimpleLoginService_AsyncProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel) : 
        base(aMessage, aClientChannel)
    {
    }
    
    public SimpleLoginService_AsyncProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel, string anInterfaceName) : 
        base(aMessage, aClientChannel, anInterfaceName)
    {
    }
    
    public SimpleLoginService_AsyncProxy(BranoMex.SDK.IRemoteService aRemoteService) : 
        base(aRemoteService)
    {
    }
    
    public SimpleLoginService_AsyncProxy(BranoMex.SDK.IRemoteService aRemoteService, string anInterfaceName) : 
        base(aRemoteService, anInterfaceName)
    {
    }
    
    public SimpleLoginService_AsyncProxy(Uri anUri) : 
        base(anUri)
    {
    }
    
    public SimpleLoginService_AsyncProxy(string aUrl) : 
        base(aUrl)
    {
    }
    
    public override string InterfaceName {
      [System.Diagnostics.DebuggerStepThroughAttribute()]
      get {
        return "SimpleLoginService";
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginLogin(string aUserID, string aPassword, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("Login")));
        ___message.WriteUtf8String("aUserID", aUserID);
        ___message.WriteUtf8String("aPassword", aPassword);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual bool EndLogin(System.IAsyncResult ___asyncResult, out UserInfo aUserInfo) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      ___message.CheckForOutputParameters();
      try {
        bool ___result = ___message.ReadBoolean("Result");
        aUserInfo = ((UserInfo)(___message.Read("aUserInfo", typeof(UserInfo), StreamingFormat.Default)));
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
  }
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("BranoMex RODL Compiler (BranoMexCSharp.sdk)", "10.0.0.1623")]
  public static class CoSimpleLoginServiceAsync
  {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static ISimpleLoginService_Async Create(BranoMex.SDK.IMessage message, BranoMex.SDK.IClientChannel clientChannel) {
      return new SimpleLoginService_AsyncProxy(message, clientChannel) as ISimpleLoginService_Async;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static ISimpleLoginService_Async Create(BranoMex.SDK.IRemoteService remoteService) {
      return new SimpleLoginService_AsyncProxy(remoteService) as ISimpleLoginService_Async;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static ISimpleLoginService_Async Create(Uri uri) {
      return new SimpleLoginService_AsyncProxy(uri) as ISimpleLoginService_Async;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static ISimpleLoginService_Async Create(string url) {
      return new SimpleLoginService_AsyncProxy(url) as ISimpleLoginService_Async;
    }
  }
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("BranoMex RODL Compiler (BranoMexCSharp.sdk)", "10.0.0.1623")]
  public class BaseLoginService_Proxy : BranoMex.SDK.Proxy, IBaseLoginService
  {
    public BaseLoginService_Proxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel) : 
        base(aMessage, aClientChannel)
    {
    }
    
    public BaseLoginService_Proxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel, string anInterfaceName) : 
        base(aMessage, aClientChannel, anInterfaceName)
    {
    }
    
    public BaseLoginService_Proxy(BranoMex.SDK.IRemoteService aRemoteService) : 
        base(aRemoteService)
    {
    }
    
    public BaseLoginService_Proxy(BranoMex.SDK.IRemoteService aRemoteService, string anInterfaceName) : 
        base(aRemoteService, anInterfaceName)
    {
    }
    
    public BaseLoginService_Proxy(Uri anUri) : 
        base(anUri)
    {
    }
    
    public BaseLoginService_Proxy(string aUrl) : 
        base(aUrl)
    {
    }
    
    public override string InterfaceName {
      [System.Diagnostics.DebuggerStepThroughAttribute()]
      get {
        return "BaseLoginService";
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual bool LoginEx(string aLoginString) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), ActiveInterfaceName, ((string)("LoginEx")));
        ___message.WriteUtf8String("aLoginString", aLoginString);
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
        bool ___result = ___message.ReadBoolean("Result");
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual void Logout() {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), ActiveInterfaceName, ((string)("Logout")));
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
      }
      finally {
        ___ClearMessage(___message);
      }
    }
  }
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("BranoMex RODL Compiler (BranoMexCSharp.sdk)", "10.0.0.1623")]
  public static class CoBaseLoginService
  {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static IBaseLoginService Create(BranoMex.SDK.IMessage message, BranoMex.SDK.IClientChannel clientChannel) {
      return new BaseLoginService_Proxy(message, clientChannel) as IBaseLoginService;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static IBaseLoginService Create(BranoMex.SDK.IRemoteService remoteService) {
      return new BaseLoginService_Proxy(remoteService) as IBaseLoginService;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static IBaseLoginService Create(Uri uri) {
      return new BaseLoginService_Proxy(uri) as IBaseLoginService;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public static IBaseLoginService Create(string url) {
      return new BaseLoginService_Proxy(url) as IBaseLoginService;
    }
  }
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("BranoMex RODL Compiler (BranoMexCSharp.sdk)", "10.0.0.1623")]
  public class BaseLoginService_AsyncProxy : BranoMex.SDK.AsyncProxy, IBaseLoginService_Async
  {
    public BaseLoginService_AsyncProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel) : 
        base(aMessage, aClientChannel)
    {
    }
    
    public BaseLoginService_AsyncProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.IClientChannel aClientChannel, string anInterfaceName) : 
        base(aMessage, aClientChannel, anInterfaceName)
    {
    }
    
    public BaseLoginService_AsyncProxy(BranoMex.SDK.IRemoteService aRemoteService) : 
        base(aRemoteService)
    {
    }
    
    public BaseLoginService_AsyncProxy(BranoMex.SDK.IRemoteService aRemoteService, string anInterfaceName) : 
        base(aRemoteService, anInterfaceName)
    {
    }
    
    public BaseLoginService_AsyncProxy(Uri anUri) : 
        base(anUri)
    {
    }
    
    public BaseLoginService_AsyncProxy(string aUrl) : 
        base(aUrl)
    {
    }
    
    public override string InterfaceName {
      [System.Diagnostics.DebuggerStepThroughAttribute()]
      get {
        return "BaseLoginService";
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginLoginEx(string aLoginString, System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("LoginEx")));
        ___message.WriteUtf8String("aLoginString", aLoginString);
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual bool EndLoginEx(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
        bool ___result = ___message.ReadBoolean("Result");
        return ___result;
      }
      finally {
        ___ClearMessage(___message);
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual System.IAsyncResult BeginLogout(System.AsyncCallback ___callback, object ___userData) {
      BranoMex.SDK.IMessage ___message = ___GetMessage();
      try {
        ___message.InitializeRequestMessage(this.ClientChannel as BranoMex.SDK.IChannel, ((string)("DataAbstract4")), this.ActiveInterfaceName, ((string)("Logout")));
        ___message.FinalizeMessage();
        System.IAsyncResult ___result = this.ClientChannel.AsyncDispatch(___message, ___callback, ___userData) as System.IAsyncResult;
        return ___result;
      }
      catch (System.Exception) {
        ___ClearMessage(___message);
        throw;
      }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public virtual void EndLogout(System.IAsyncResult ___asyncResult) {
      BranoMex.SDK.IMessage ___message = ((BranoMex.SDK.IClientAsyncResult)(___asyncResult)).Message;
      try {
      }
      finally {
        ___ClearMessage(___message);
      }
    }
  }
}
