/*
 * Maps each remote DataAbstractService call onto IDataAbstractService. An invoker reads the named
 * arguments from the incoming IMessage, casts the instance and calls the method. It then
 * initializes the same message as the matching Response under DataAbstract4/DataAbstractService,
 * writes Result and any out value, and finalizes it. Invokers that handle arrays or Binary values
 * register them with an ObjectDisposer released in finally, so anything added before a failure is
 * still disposed. The two notification registration calls build an empty response but flag it
 * roNoResponse.
 */
namespace BranoMex.DataAbstract.Server
{
  using System.Data;
  using System.Reflection;

  using BranoMex.SDK;
  using BranoMex.SDK.Server;
  using BranoMex.SDK.Types;

  using BranoMex.Common.Collections;
  using BranoMex.DataAbstract.Server.Resources;
	
  [Obfuscation(Exclude = true)]
  [InvokerAttribute]
  public class DataAbstractService_Invoker	{
    /// <summary>
    /// Only strings are involved, so the filter goes straight to GetSchema and the returned text is
    /// written as UTF-8 with no disposer.
    /// </summary>
    public static void Invoke_GetSchema(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      string _aFilter;
      string _Result;

      _aFilter = __Message.ReadUtf8String ("aFilter");

      _Result = ((IDataAbstractService) __Instance).GetSchema (_aFilter);

      __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "GetSchemaResponse");

      __Message.WriteUtf8String("Result", _Result);
			__Message.FinalizeMessage();

			__oResponseOptions = ResponseOptions.roDefault;
    }

    public static void Invoke_GetData(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      // The disposer receives both input arrays and the Binary result; finally releases whichever
      // were added, whether the reply was finished or an exception occurred.
      var __Disposer = new ObjectDisposer(3);
      try {
        string[] _aTableNameArray;
        TableRequestInfo[] _aTableRequestInfoArray;
        Binary _Result;

        // Table names are read as an array of UTF-8 strings, while the request-info array uses the
        // default streaming format.
        _aTableNameArray = (string[])__Message.Read ("aTableNameArray", typeof(string[]), StreamingFormat.Utf8String);
        _aTableRequestInfoArray = (TableRequestInfo[])__Message.Read ("aTableRequestInfoArray", typeof(TableRequestInfo[]), StreamingFormat.Default);
        __Disposer.Add(_aTableNameArray);
        __Disposer.Add(_aTableRequestInfoArray);

        _Result = ((IDataAbstractService) __Instance).GetData (_aTableNameArray, _aTableRequestInfoArray);
        // The result is added before it is written, so it is released even if serializing it into
        // the reply throws.
        __Disposer.Add(_Result);
 
        __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "GetDataResponse");

        __Message.Write("Result", _Result, typeof(Binary), StreamingFormat.Default);
     		__Message.FinalizeMessage();

     		__oResponseOptions = ResponseOptions.roDefault;
      } finally	{
   		  __Disposer.Dispose();
    	}
    }
    
    public static void Invoke_UpdateData(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      var __Disposer = new ObjectDisposer(2);
      try {
        Binary _aDelta;
        Binary _Result;

        _aDelta = (Binary)__Message.Read ("aDelta", typeof(Binary), StreamingFormat.Default);
        // The delta is registered before UpdateData runs, so it is disposed even if the update
        // throws.
        __Disposer.Add(_aDelta);

        _Result = ((IDataAbstractService) __Instance).UpdateData (_aDelta);
        __Disposer.Add(_Result);

        __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "UpdateDataResponse");

        __Message.Write("Result", _Result, typeof(Binary), StreamingFormat.Default);
     		__Message.FinalizeMessage();

     		__oResponseOptions = ResponseOptions.roDefault;
      } finally	{
     		__Disposer.Dispose();
    	}
    }
    
    public static void Invoke_ExecuteCommand(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      var __Disposer = new ObjectDisposer(1);
      try {
        string _aCommandName;
        DataParameter[] _aParameterArray;
        int _Result;

        _aCommandName = __Message.ReadUtf8String ("aCommandName");
        _aParameterArray = (DataParameter[])__Message.Read ("aParameterArray", typeof(DataParameter[]), StreamingFormat.Default);
      // The parameter array is the only disposable here; the int result is written with
      // WriteInt32.
      __Disposer.Add(_aParameterArray);
      _Result = ((IDataAbstractService) __Instance).ExecuteCommand (_aCommandName, _aParameterArray);

        __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "ExecuteCommandResponse");

        __Message.WriteInt32("Result", _Result);
     		__Message.FinalizeMessage();

     		__oResponseOptions = ResponseOptions.roDefault;
      } finally	{
     		__Disposer.Dispose();
    	}
    }
    
    public static void Invoke_ExecuteCommandEx(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      var __Disposer = new ObjectDisposer(2);
      try {
        string _aCommandName;
        DataParameter[] _aInputParameters;
        int _Result;
        DataParameter[] _aOutputParameters;

        _aCommandName = __Message.ReadUtf8String ("aCommandName");
        _aInputParameters = (DataParameter[])__Message.Read ("aInputParameters", typeof(DataParameter[]), StreamingFormat.Default);
      __Disposer.Add(_aInputParameters);
      _Result = ((IDataAbstractService) __Instance).ExecuteCommandEx (_aCommandName, _aInputParameters, out _aOutputParameters);
     // The out array is registered as soon as the call returns, then written after Result. Finally
     // therefore disposes both the input and the output parameter arrays.
     __Disposer.Add(_aOutputParameters);

        __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "ExecuteCommandExResponse");

        __Message.WriteInt32("Result", _Result);
        __Message.Write("aOutputParameters", _aOutputParameters, typeof(DataParameter[]), StreamingFormat.Default);
     		__Message.FinalizeMessage();

     		__oResponseOptions = ResponseOptions.roDefault;
      } finally	{
     		__Disposer.Dispose();
    	}
    }
    
    public static void Invoke_GetTableSchema(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      var __Disposer = new ObjectDisposer(1);
      try {
        string[] _aTableNameArray;
        string _Result;

        _aTableNameArray = (string[])__Message.Read ("aTableNameArray", typeof(string[]), StreamingFormat.Utf8String);
      // Only the name array needs releasing; the table schema comes back as a plain string.
      __Disposer.Add(_aTableNameArray);
      _Result = ((IDataAbstractService) __Instance).GetTableSchema (_aTableNameArray);

        __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "GetTableSchemaResponse");

        __Message.WriteUtf8String("Result", _Result);
     		__Message.FinalizeMessage();

     		__oResponseOptions = ResponseOptions.roDefault;
      } finally	{
     		__Disposer.Dispose();
    	}
    }
    
    public static void Invoke_GetCommandSchema(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      var __Disposer = new ObjectDisposer(1);
      try {
        string[] _aCommandNameArray;
        string _Result;

        _aCommandNameArray = (string[])__Message.Read ("aCommandNameArray", typeof(string[]), StreamingFormat.Utf8String);
        // Same shape as GetTableSchema: the command-name array is disposed in finally and the
        // schema string is written as UTF-8.
        __Disposer.Add(_aCommandNameArray);
        _Result = ((IDataAbstractService) __Instance).GetCommandSchema (_aCommandNameArray);

        __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "GetCommandSchemaResponse");

        __Message.WriteUtf8String("Result", _Result);
     		__Message.FinalizeMessage();

     		__oResponseOptions = ResponseOptions.roDefault;
      } finally	{
     		__Disposer.Dispose();
    	}
    }
    
    public static void Invoke_SQLGetData(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      var __Disposer = new ObjectDisposer(1);
      try {
        string _aSQLText;
        bool _aIncludeSchema;
        int _aMaxRecords;
        Binary _Result;

        _aSQLText = __Message.ReadUtf8String ("aSQLText");
        _aIncludeSchema = __Message.ReadBoolean ("aIncludeSchema");
        _aMaxRecords = __Message.ReadInt32 ("aMaxRecords");
        // The SQL text, include-schema flag and max record count are passed as read; only the
        // Binary result is registered for disposal.
        _Result = ((IDataAbstractService) __Instance).SQLGetData (_aSQLText, _aIncludeSchema, _aMaxRecords);
     __Disposer.Add(_Result);
      __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "SQLGetDataResponse");

        __Message.Write("Result", _Result, typeof(Binary), StreamingFormat.Default);
     		__Message.FinalizeMessage();

     		__oResponseOptions = ResponseOptions.roDefault;
      } finally	{
     		__Disposer.Dispose();
    	}
    }
    
    public static void Invoke_SQLGetDataEx(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      var __Disposer = new ObjectDisposer(1);
      try {
        string _aSQLText;
        bool _aIncludeSchema;
        int _aMaxRecords;
        string _aDynamicWhereXML;
        Binary _Result;

        _aSQLText = __Message.ReadUtf8String ("aSQLText");
        _aIncludeSchema = __Message.ReadBoolean ("aIncludeSchema");
        _aMaxRecords = __Message.ReadInt32 ("aMaxRecords");
        // The dynamic where XML is read with ReadWideString, unlike the SQL text, which is read as
        // UTF-8.
        _aDynamicWhereXML = __Message.ReadWideString ("aDynamicWhereXML");

        _Result = ((IDataAbstractService) __Instance).SQLGetDataEx (_aSQLText, _aIncludeSchema, _aMaxRecords, _aDynamicWhereXML);
     __Disposer.Add(_Result);
      __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "SQLGetDataExResponse");

        __Message.Write("Result", _Result, typeof(Binary), StreamingFormat.Default);
     		__Message.FinalizeMessage();

     		__oResponseOptions = ResponseOptions.roDefault;
      } finally	{
     		__Disposer.Dispose();    	}
    }
    
    /// <summary>
    /// Only a string in and an int out, so there is no disposer or try/finally.
    /// </summary>
    public static void Invoke_SQLExecuteCommand(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      string _aSQLText;
      int _Result;

      _aSQLText = __Message.ReadUtf8String ("aSQLText");

      _Result = ((IDataAbstractService) __Instance).SQLExecuteCommand (_aSQLText);

      __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "SQLExecuteCommandResponse");

      __Message.WriteInt32("Result", _Result);
			__Message.FinalizeMessage();

			__oResponseOptions = ResponseOptions.roDefault;
    }
    
    public static void Invoke_SQLExecuteCommandEx(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      string _aSQLText;
      string _aDynamicWhereXML;
      int _Result;

      _aSQLText = __Message.ReadUtf8String ("aSQLText");
      // As in SQLGetDataEx, the dynamic where XML is read with ReadWideString while the SQL text
      // uses UTF-8.
      _aDynamicWhereXML = __Message.ReadWideString ("aDynamicWhereXML");

      _Result = ((IDataAbstractService) __Instance).SQLExecuteCommandEx (_aSQLText, _aDynamicWhereXML);

      __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "SQLExecuteCommandExResponse");

      __Message.WriteInt32("Result", _Result);
			__Message.FinalizeMessage();

			__oResponseOptions = ResponseOptions.roDefault;
    }

		/// <summary>
		/// DatasetNames arrives as a single UTF-8 string rather than an array, and the scripts come
		/// back as one string.
		/// </summary>
		public static void Invoke_GetDatasetScripts(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
			string _DatasetNames;
			string _Result;

			_DatasetNames = __Message.ReadUtf8String ("DatasetNames");

			_Result = ((IDataAbstractService)__Instance).GetDatasetScripts(_DatasetNames);

			__Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "GetDatasetScriptsResponse");

			__Message.WriteUtf8String("Result", _Result);
			__Message.FinalizeMessage();

			__oResponseOptions = ResponseOptions.roDefault;
		}
    
    public static void Invoke_RegisterForDataChangeNotification(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      string _aTableName;
      _aTableName = __Message.ReadUtf8String ("aTableName");

      ((IDataAbstractService) __Instance).RegisterForDataChangeNotification(_aTableName);

      __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "RegisterForDataChangeNotificationResponse");

      __Message.FinalizeMessage();


      // Unlike the other invokers' roDefault, roNoResponse means no reply is returned, even though
      // an empty response was initialized and finalized.
      __oResponseOptions = ResponseOptions.roNoResponse;
    }

    public static void Invoke_UnregisterForDataChangeNotification(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      string _aTableName;
      _aTableName = __Message.ReadUtf8String ("aTableName");

      ((IDataAbstractService) __Instance).UnregisterForDataChangeNotification(_aTableName);

      __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "DataAbstractService", "UnregisterForDataChangeNotificationResponse");

      __Message.FinalizeMessage();


      // Same pattern as registration: an empty response is finalized and then flagged
      // roNoResponse.
      __oResponseOptions = ResponseOptions.roNoResponse;
    }
  }		
}
