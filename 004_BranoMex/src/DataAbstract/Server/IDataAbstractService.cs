using System;
using BranoMex.SDK;
namespace BranoMex.DataAbstract.Server {
 /// <summary>
 /// Remote data service contract. Table names and request infos are passed as parallel arrays, so
 /// both must have the same length and order.
 /// </summary>
 public interface IDataAbstractService : IROService  {

  #region Service

  /// <summary>Retrieves the Database Model.</summary>
  string GetSchema(string aFilter);

  
  /// <summary>Retrieves Data.</summary>
  BranoMex.SDK.Types.Binary GetData(string[] aTableNameArray, TableRequestInfo[] aTableRequestInfoArray);

  
  /// <summary>Updates the Data in the Database.</summary>
  BranoMex.SDK.Types.Binary UpdateData(BranoMex.SDK.Types.Binary aDelta);

  
  /// <summary>Executes a Command.</summary>
  int ExecuteCommand(string aCommandName, DataParameter[] aParameterArray);

  /// <summary>Executes a Command.</summary>
  int ExecuteCommandEx(string aCommandName, DataParameter[] aInputParameters, out DataParameter[] aOutputParameters);

  /// <summary>GetTableSchema.</summary>
  string GetTableSchema(string[] aTableNameArray);

  /// <summary>GetCommandSchema.</summary>
  string GetCommandSchema(string[] aCommandNameArray);

  /// <summary>SQLGetData.</summary>
  BranoMex.SDK.Types.Binary SQLGetData(string aSQLText, bool aIncludeSchema, int aMaxRecords);

  /// <summary>SQLGetData.</summary>
  BranoMex.SDK.Types.Binary SQLGetDataEx(string aSQLText, bool aIncludeSchema, int aMaxRecords, string aDynamicWhereXML);

  /// <summary>SQLExecuteCommand.</summary>
  int SQLExecuteCommand(string aSQLText);

  /// <summary>SQLExecuteCommand.</summary>
  int SQLExecuteCommandEx(string aSQLText, string aDynamicWhereXML);

  /// <summary>Returns the scripts for the specified Dataset(s); use a comma as delimiter for multiple Dataset Names.</summary>
  string GetDatasetScripts(string DatasetNames);

  /// <summary>Registers current user instance for DataChangeNotification for given datatable.</summary>
  void RegisterForDataChangeNotification(string aTableName);

  /// <summary>Un-registers current user instance for DataChangeNotification for given datatable.</summary>
  void UnregisterForDataChangeNotification(string aTableName);

  #endregion
 }

 /// <summary>
 /// Async form of IDataAbstractService. Each Begin call must be matched by its End call with the
 /// same IAsyncResult to get the result or the exception.
 /// </summary>
 public interface IDataAbstractService_Async : IROService_Async {
  #region Service

  /// <summary>Retrieves the Database Model.</summary>
  IAsyncResult BeginGetSchema(string aFilter, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Returns the same schema text that GetSchema returns for the filter given to BeginGetSchema.
  /// </summary>
  string EndGetSchema(IAsyncResult ___asyncResult);

  
  /// <summary>Retrieves Data.</summary>
  IAsyncResult BeginGetData(string[] aTableNameArray, TableRequestInfo[] aTableRequestInfoArray, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Returns the packed data stream for the tables requested in BeginGetData.
  /// </summary>
  BranoMex.SDK.Types.Binary EndGetData(IAsyncResult ___asyncResult);

  
  /// <summary>Updates the Data in the Database.</summary>
  IAsyncResult BeginUpdateData(BranoMex.SDK.Types.Binary aDelta, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Returns the stream that UpdateData returns for the delta sent in BeginUpdateData.
  /// </summary>
  BranoMex.SDK.Types.Binary EndUpdateData(IAsyncResult ___asyncResult);

  
  /// <summary>Executes a Command.</summary>
  IAsyncResult BeginExecuteCommand(string aCommandName, DataParameter[] aParameterArray, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Returns the int that ExecuteCommand returns.
  /// </summary>
  int EndExecuteCommand(IAsyncResult ___asyncResult);

  /// <summary>Executes a Command.</summary>
  IAsyncResult BeginExecuteCommandEx(string aCommandName, DataParameter[] aInputParameters, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Output parameters come back here, not from the Begin call, because only the End call has the
  /// finished result.
  /// </summary>
  int EndExecuteCommandEx(IAsyncResult ___asyncResult, out DataParameter[] aOutputParameters);

  /// <summary>GetTableSchema.</summary>
  IAsyncResult BeginGetTableSchema(string[] aTableNameArray, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Returns the schema text for the tables named in BeginGetTableSchema.
  /// </summary>
  string EndGetTableSchema(IAsyncResult ___asyncResult);

  /// <summary>GetCommandSchema.</summary>
  IAsyncResult BeginGetCommandSchema(string[] aCommandNameArray, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Returns the schema text for the commands named in BeginGetCommandSchema.
  /// </summary>
  string EndGetCommandSchema(IAsyncResult ___asyncResult);

  /// <summary>SQLGetData.</summary>
  IAsyncResult BeginSQLGetData(string aSQLText, bool aIncludeSchema, int aMaxRecords, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Returns the same result as SQLGetData for the SQL text, schema flag and record limit given to
  /// BeginSQLGetData.
  /// </summary>
  BranoMex.SDK.Types.Binary EndSQLGetData(IAsyncResult ___asyncResult);

  /// <summary>SQLGetData.</summary>
  IAsyncResult BeginSQLGetDataEx(string aSQLText, bool aIncludeSchema, int aMaxRecords, string aDynamicWhereXML, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Same as EndSQLGetData, with the dynamic where XML from BeginSQLGetDataEx also applied.
  /// </summary>
  BranoMex.SDK.Types.Binary EndSQLGetDataEx(IAsyncResult ___asyncResult);

  /// <summary>SQLExecuteCommand.</summary>
  IAsyncResult BeginSQLExecuteCommand(string aSQLText, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Returns the int that SQLExecuteCommand returns.
  /// </summary>
  int EndSQLExecuteCommand(IAsyncResult ___asyncResult);

  /// <summary>SQLExecuteCommand.</summary>
  IAsyncResult BeginSQLExecuteCommandEx(string aSQLText, string aDynamicWhereXML, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Returns the int that SQLExecuteCommandEx returns.
  /// </summary>
  int EndSQLExecuteCommandEx(IAsyncResult ___asyncResult);

  /// <summary>Returns the scripts for the specified Dataset(s); use a comma as delimiter for multiple Dataset Names.</summary>
  IAsyncResult BeginGetDatasetScripts(string DatasetNames, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Returns the scripts text; names passed to BeginGetDatasetScripts are comma separated.
  /// </summary>
  string EndGetDatasetScripts(IAsyncResult ___asyncResult);

  /// <summary>Registers current user instance for DataChangeNotification for given datatable.</summary>
  IAsyncResult BeginRegisterForDataChangeNotification(string aTableName, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Completes registration; nothing is returned, but server errors surface here.
  /// </summary>
  void EndRegisterForDataChangeNotification(IAsyncResult ___asyncResult);

  /// <summary>Un-registers current user instance for DataChangeNotification for given datatable.</summary>
  IAsyncResult BeginUnregisterForDataChangeNotification(string aTableName, AsyncCallback ___callback, Object ___userData);
  /// <summary>
  /// Completes unregistration; server errors surface here as well.
  /// </summary>
  void EndUnregisterForDataChangeNotification(IAsyncResult ___asyncResult);
  #endregion
 }

 #region DataChangeNotification
 /// <summary>
 /// Event sink; the EventSink Name and invoker type must match what the server fires.
 /// </summary>
 [EventSink(Name="DataChangeNotification", InvokerClass=typeof(DataChangeNotification_EventSinkInvoker))] [System.Reflection.Obfuscation(Exclude=true)] public interface IDataChangeNotification : IROEventSink
 {
   /// <summary>
   /// aDelta carries the changes made to the named table.
   /// </summary>
   void OnDataTableChanged(string aTableName, BranoMex.SDK.Types.Binary aDelta);
 }
 #endregion

}
