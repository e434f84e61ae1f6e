/*
 * Talks to a remote data service on behalf of the LINQ data adapter, using three request objects
 * (schema, data fetch, data update), a remote command for named commands, and login service
 * proxies for sessions. Before any remote work, CheckAdapterSettings builds a RemoteService from
 * TargetUrl and a default binary streamer if none are set, so TargetUrl or RemoteService must be
 * given first. A fetch sends table names and TableRequestInfo objects, reads the returned binary
 * through the streamer, and passes each table's reader and column map to a caller-supplied fill
 * callback. An update writes deltas into a binary, sends it, and reads any returned binary back
 * into the same Delta objects. The Begin/End variants follow the same flow, with their async
 * result objects carrying the state that the End methods need.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Security.Permissions;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Data;

using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;
using BranoMex.SDK;
using BranoMex.SDK.Types;
using BranoMex.SDK.Bin2;
using BranoMex.DataAbstract.Utils.BranoMex.DataAbstract.Utils;

namespace BranoMex.DataAbstract.Linq
{
  /// <summary>
  /// Overrides the schema, fetch, update and command hooks of LinqDataAdapter so that each one
  /// travels over the RemoteService held here.
  /// </summary>
  [ToolboxBitmap(typeof(RemoteDataAdapter), "Glyphs.RemoteDataAdapter.bmp")]
  public class LinqRemoteDataAdapter : LinqDataAdapter, IBaseRemoteDataAdapter
  {

    #region Fields

    /// <summary>
    /// Transport shared by the three request objects. It is assigned through the RemoteService
    /// property so that all of them stay on the same service.
    /// </summary>
    private RemoteService fRemoteService;
    /// <summary>
    /// Used only by CheckAdapterSettings to build a default RemoteService when no service has been
    /// assigned.
    /// </summary>
    private string fTargetUrl;

    /// <summary>
    /// Credentials are kept in one of two forms: a full login string, or a user name and password.
    /// Each setter clears the other form, and GetLoginString prefers a non-empty login string.
    /// </summary>
    private string fLoginString = null;
    private string fUserName = null;
    private string fPassword = null;

    /// <summary>
    /// Holds the boolean returned by LoginEx in Login(string). Logout and EndLogout reset it to
    /// false.
    /// </summary>
    private bool fIsLoggedIn;

    /// <summary>
    /// Created once per instance in InitializeServerRequests. The properties expose them read-only,
    /// so callers configure their parameters in place rather than replacing them.
    /// </summary>
    private SchemaRequest fSchemaCall;
    private DataUpdateRequest fDataUpdateCall;
    private DataRequestRequest fDataRequestCall;

    /// <summary>
    /// Runs ExecuteCommandEx calls. Its RemoteService is reassigned before every execution.
    /// </summary>
    private RemoteCommand _remoteCommand;
    /// <summary>
    /// Serializes outgoing deltas and parses incoming data and deltas. If left null,
    /// CheckAdapterSettings sets a Bin2DataStreamer with SendReducedDelta on.
    /// </summary>
    private DataStreamer fStreamer = null;

    /// <summary>
    /// These default to SERVICE_LOGIN and SERVICE_DATA. The data name goes to a RemoteService built
    /// from TargetUrl, and the login name goes to each login proxy.
    /// </summary>
    private string fLoginServiceName;
    private string fDataServiceName;

    /// <summary>
    /// Raised before a login string is built, with LoginString preloaded. If a handler leaves the
    /// string null or empty, the string is built from UserName and Password instead.
    /// </summary>
    [Category("Login")]
    public event LoginStringEventHandler GeneratingLoginString = null;
    /// <summary>
    /// Raised with the final login string. Whatever a handler leaves in the arguments is the exact
    /// string that Login sends.
    /// </summary>
    [Category("Login")]
    public event LoginStringEventHandler GeneratedLoginString = null;

    #endregion

    #region Properties

    [Category("Communication")]
    public RemoteService RemoteService
    {
      // Assigning a service discards TargetUrl and pushes the service to all three request
      // objects. Because CheckAdapterSettings creates the default service through this setter,
      // TargetUrl reads null once that service exists.
      set
      {
        fTargetUrl = null;
        fRemoteService = value;
        DataRequestCall.RemoteService = fRemoteService;
        DataUpdateCall.RemoteService = fRemoteService;
        SchemaCall.RemoteService = fRemoteService;
      }
      get { return fRemoteService; }
    }

    [Category("Dynamic Method Binding")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [TypeConverter("BranoMex.SDK.Designtime.DynamicRequestInlineTypeConverter, BranoMex.DataAbstract.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
    public SchemaRequest SchemaCall
    {
      get { return fSchemaCall; }
    }

    [Category("Streaming")]
    public DataStreamer DataStreamer
    {
      get { return fStreamer; }
      set { fStreamer = (DataStreamer)value; }
    }

    [Category("Dynamic Method Binding")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [TypeConverter("BranoMex.SDK.Designtime.DynamicRequestInlineTypeConverter, BranoMex.DataAbstract.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
    public DataUpdateRequest DataUpdateCall
    {
      get { return fDataUpdateCall; }
    }

    [Category("Dynamic Method Binding")]
    [TypeConverter("BranoMex.SDK.Designtime.DynamicRequestInlineTypeConverter, BranoMex.DataAbstract.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public DataRequestRequest DataRequestCall
    {
      get { return fDataRequestCall; }
    }

    [Category("Communication")]
    public string TargetUrl
    {
      get { return fTargetUrl; }
      set
      {
        // Reassigning the same URL keeps the existing service. A new URL only nulls the service
        // field, so the next CheckAdapterSettings builds a fresh service for that URL.
        if (fTargetUrl == value)
          return;
        fRemoteService = null;
        fTargetUrl = value;
      }
    }

    /// <summary>
    /// Name of the BaseLoginService to call
    /// </summary>
    [Category("Communication")]
    [DefaultValue("LoginService")]
    public string LoginServiceName
    {
      get { return fLoginServiceName; }
      set { fLoginServiceName = value; }
    }

    [Category("Communication")]
    [DefaultValue("DataService")]
    public string DataServiceName
    {
      get { return fDataServiceName; }
      set { fDataServiceName = value; }
    }

    /// <summary>
    /// The string used for authentication, with full control over what went into that string.
    /// Setting LoginString clears UserName and Password.
    /// </summary>
    [Category("Login")]
    public string LoginString
    {
      get { return fLoginString; }
      set
      {
        if (fLoginString == value)
          return;

        fLoginString = value;

        // clear these, because LoginString is superior to them.
        fUserName = null;
        fPassword = null;
      }
    }

    /// <summary>
    /// The username to use for authentication, along with <see cref="Password"/>.
    /// Setting UserName clears the <see cref="LoginString"/> property.
    /// </summary>
    [Category("Login")]
    public string UserName
    {
      get { return fUserName; }
      set
      {
        if (fUserName == value)
          return;

        fUserName = value;

        // clear the login string, because UserName is superior to it.
        fLoginString = null;
      }
    }

    /// <summary>
    /// The password to use for authentication, along with <see cref="UserName"/>.
    /// Setting password clears the <see cref="LoginString"/> property.
    /// </summary>
    [Category("Login")]
    public string Password
    {
      get { return fPassword; }
      set
      {
        if (fPassword == value)
          return;

        fPassword = value;

        // clear the login string, because password is superior to it.
        fLoginString = null;
      }
    }

    /// <summary>
    /// Queries the client DataAdapter about wether the session is logged in or not.
    /// </summary>
    [Browsable(false)]
    public bool IsLoggedIn
    {
      get { return fIsLoggedIn; }
      private set { fIsLoggedIn = value; }
    }

    #endregion

    #region Constructors

    public LinqRemoteDataAdapter()
      : base()
    {
      // Both base constructors lead to the same setup: default service names, new request objects,
      // and the command's parameter layout.
      InitializeInstance();
    }

    public LinqRemoteDataAdapter(string targetUrl)
      : this()
    {
      // Goes through the TargetUrl setter, so the service field is cleared and a RemoteService is
      // built on first use.
      this.TargetUrl = targetUrl;
    }

    public LinqRemoteDataAdapter(System.ComponentModel.IContainer container)
      : base(container)
    {

      InitializeInstance();
    }

    #endregion

    #region Non-public Instance Methods

    /// <summary>
    /// Each value is wrapped in quotes, with embedded quotes doubled, and null becomes empty. For
    /// example, user a"b with password p gives User="a""b";Password="p".
    /// </summary>
    private static string GetLoginString(string username, string password)
    {
      return string.Format("User=\"{0}\";Password=\"{1}\"", (username ?? "").Replace("\"", "\"\""), (password ?? "").Replace("\"", "\"\""));
    }

    private string GetLoginString()
    {
      // The stored LoginString is offered to GeneratingLoginString handlers first, which may
      // replace it.
      var args1 = new LoginStringEventArgs(LoginString);
      TriggerGeneratingLoginString(args1);


      string loginStr = args1.LoginString;

      // A null or empty result means no login string was supplied, so one is composed from the
      // current UserName and Password fields.
      if (string.IsNullOrEmpty(loginStr))
        loginStr = GetLoginString(UserName, Password);

      // The chosen string then passes through GeneratedLoginString, so handlers see and may alter
      // the final value.
      var args2 = new LoginStringEventArgs(loginStr);
      TriggerGeneratedLoginString(args2);

      return args2.LoginString;
    }

    /// <summary>
    /// Protected and virtual, so a subclass can intercept both login events without subscribing to
    /// them.
    /// </summary>
    protected virtual void TriggerGeneratingLoginString(LoginStringEventArgs e)
    {
      if (GeneratingLoginString != null)
        GeneratingLoginString(this, e);
    }

    protected virtual void TriggerGeneratedLoginString(LoginStringEventArgs e)
    {
      if (GeneratedLoginString != null)
        GeneratedLoginString(this, e);
    }

    /// <summary>
    /// Login calls also need the transport, so this runs the adapter check first, which may create
    /// the default RemoteService. It then requires a login service name.
    /// </summary>
    private void CheckLoginServiceSettings()
    {
      CheckAdapterSettings();

      if (string.IsNullOrEmpty(fLoginServiceName))
        throw new DACommunicationException("LoginServiceName is not set");
    }

    #endregion

    #region Overriden Methods
    protected override void CheckAdapterSettings()
    {
      // With no service and no URL there is nothing to connect to, so the call fails. Otherwise a
      // default service is created for the URL and the data service name.
      if (RemoteService == null)
      {
        if (string.IsNullOrEmpty(TargetUrl))
          throw new DACommunicationException("RemoteService is not set. Cannot instaniate default RemoteService instance because TargetUri is not set as well");

        RemoteService = new RemoteService(TargetUrl, true, fDataServiceName);
      }

      if (fStreamer == null)
        fStreamer = new Bin2DataStreamer() { SendReducedDelta = true };
    }

    /// <summary>
    /// One streamer does two passes: it writes every delta into outgoingDelta, then reads the
    /// server's reply back into the same delta objects. Each pass ends in finally, so
    /// FinalizeStreamer runs even when a write or read throws. A null array sends an empty stream.
    /// </summary>
    protected override void InternalUpdate(Delta[] deltas)
    {
      CheckAdapterSettings();
      Binary outgoingDelta = new Binary();

      fStreamer.InitializeStreamer(outgoingDelta, StreamerInitialization.Write);
      try
      {
        if (deltas != null)
          foreach (var delta in deltas)
            fStreamer.WriteDelta(delta, DynamicSelect);
      }
      finally
      {
        fStreamer.FinalizeStreamer();
      }

      // The parameter names come from the request object's configured roles, so a customized
      // DataUpdateCall keeps working as long as those roles are set.
      DataUpdateCall.ParameterByName(DataUpdateCall.OutgoingDeltaParameter).Value = outgoingDelta;

      DataUpdateCall.MakeRequest();

      BranoMex.SDK.Types.Binary incomingDelta = DataUpdateCall.ParameterByName(DataUpdateCall.IncomingDeltaParameter).Value as BranoMex.SDK.Types.Binary;

      // If the call returns no binary, there is nothing to merge, and the deltas stay as they were
      // sent.
      if (incomingDelta == null)
        return;

      fStreamer.InitializeStreamer(incomingDelta, StreamerInitialization.ReadFromBeginning);
      try
      {
        // Deltas are read back in the same array order used for writing, with each ReadDelta
        // updating its own Delta object.
        if (deltas != null)
          foreach (var delta in deltas)
            fStreamer.ReadDelta(delta);
      }
      finally
      {
        fStreamer.FinalizeStreamer();
      }

    }

    /// <summary>
    /// Only the serialization and the parameter assignment run between EnterCriticalSection and
    /// ExitCriticalSection under Updating. The network call starts after the section is left. The
    /// deltas array is stored in the result so that EndInternalUpdate can read into the same
    /// objects.
    /// </summary>
    protected override IAsyncResult BeginInternalUpdate(Delta[] deltas, System.AsyncCallback callback, object state)
    {
      CheckAdapterSettings();
      EnterCriticalSection(DataAdapterStatus.Updating);
      try
      {
        Binary outgoingDelta = new Binary();

        fStreamer.InitializeStreamer(outgoingDelta, StreamerInitialization.Write);
        try
        {
          for (int i = 0; i < (deltas == null ? 0 : deltas.Length); i++)
            fStreamer.WriteDelta(deltas[i], DynamicSelect);
        }
        finally
        {
          fStreamer.FinalizeStreamer();
        }

        DataUpdateCall.ParameterByName(DataUpdateCall.OutgoingDeltaParameter).Value = outgoingDelta;
      }
      finally
      {
        ExitCriticalSection();
      }

      var result = new LinqDataUpdateAsyncResult(callback, deltas);

      // The request completes through the wrapper's Callback. The request's own async result is
      // kept so that EndMakeRequest can be called with it later.
      result.AsyncResult = DataUpdateCall.BeginMakeRequest(result.Callback, state);

      return result as IAsyncResult;
    }

    protected override void EndInternalUpdate(IAsyncResult ar)
    {
      // ar must be the LinqDataUpdateAsyncResult returned by BeginInternalUpdate. For any other
      // object, the as-cast yields null and the member access throws.
      DataUpdateCall.EndMakeRequest((ar as LinqDataUpdateAsyncResult).AsyncResult);

      BranoMex.SDK.Types.Binary incomingDelta = DataUpdateCall.ParameterByName(DataUpdateCall.IncomingDeltaParameter).Value as BranoMex.SDK.Types.Binary;

      if (incomingDelta == null)
        return;

      fStreamer.InitializeStreamer(incomingDelta, StreamerInitialization.ReadFromBeginning);
      try
      {
        // The null-array guard matches the write loop in BeginInternalUpdate, so a null array
        // reads nothing.
        for (int i = 0; i < ((ar as LinqDataUpdateAsyncResult).Deltas == null ? 0 : (ar as LinqDataUpdateAsyncResult).Deltas.Length); i++)
          fStreamer.ReadDelta((ar as LinqDataUpdateAsyncResult).Deltas[i]);
      }
      finally
      {
        fStreamer.FinalizeStreamer();
      }

    }

    /// <summary>
    /// Fetches the streamer's binary schema through SchemaCall. The parameter value is cleared
    /// after reading, so the request object no longer holds the binary between calls.
    /// </summary>
    protected override Binary ReadStreamerSchema()
    {
      CheckAdapterSettings();

      SchemaCall.MakeRequest();

      var par = SchemaCall.ParameterByName(SchemaCall.IncomingSchemaParameter);
      var streamerSchema = (Binary)par.Value;
      par.Value = null;

      return streamerSchema;
    }

    protected override int InternalExecuteCommand(string commandName, BranoMex.DataAbstract.Server.DataParameter[] inputParameters, out BranoMex.DataAbstract.Server.DataParameter[] outputParameterts)
    {
      // Reassigned on every call because the service may have been replaced or created lazily
      // since construction.
      _remoteCommand.RemoteService = RemoteService;

      return _remoteCommand.Execute(commandName, inputParameters, out outputParameterts);
    }

    /// <summary>
    /// Keeps the proxy that began a login or logout. The End methods then call EndLoginEx or
    /// EndLogout on that same proxy, with the stored inner async result.
    /// </summary>
    private class LoginAsyncResult : BaseDataAdapter.AsyncResultWrapper
    {

      private readonly IBaseLoginService_Async fService;

      public LoginAsyncResult(AsyncCallback callback, IBaseLoginService_Async service)
        : base(callback)
      {
        fService = service;
      }

      public IBaseLoginService_Async Service
      {
        get { return fService; }
      }
    }
    
    #endregion

    #region Instance Methods
    private void InitializeInstance()
    {
      InitializeProperties();
      InitializeServerRequests();
      InitializeRemoteCommand();
    }

    private void InitializeProperties()
    {
      fIsLoggedIn = false;
      fLoginServiceName = SERVICE_LOGIN;
      fDataServiceName = SERVICE_DATA;
    }

    private void InitializeServerRequests()
    {

      fSchemaCall = new SchemaRequest(this);
      fDataUpdateCall = new DataUpdateRequest(this);
      fDataRequestCall = new DataRequestRequest(this);
    }

    private void InitializeRemoteCommand()
    {
      // Builds the parameter layout: command name and input parameters go in, affected rows come
      // back as the result, and output parameters come back out. Clearing first ensures only these
      // four parameters exist.
      var remoteCommand = new RemoteCommand();

      remoteCommand.ExecuteCall.Parameters.Clear();

      // Each Add returns the new parameter, and its Name is recorded as the role the command reads
      // and writes.
      remoteCommand.ExecuteCall.OutgoingCommandNameParameter = remoteCommand.ExecuteCall.Parameters.Add("aCommandName", "String", ParameterDirection.In).Name;
      remoteCommand.ExecuteCall.OutgoingParametersParameter = remoteCommand.ExecuteCall.Parameters.Add("aInputParameters", "DataParameterArray", ParameterDirection.In).Name;
      remoteCommand.ExecuteCall.IncomingAffectedRowsParameter = remoteCommand.ExecuteCall.Parameters.Add("Result", "Integer", ParameterDirection.Result).Name;
      remoteCommand.ExecuteCall.IncomingParametersParameter = remoteCommand.ExecuteCall.Parameters.Add("aOutputParameters", "DataParameterArray", ParameterDirection.Out).Name;
      remoteCommand.ExecuteCall.MethodName = "ExecuteCommandEx";

      _remoteCommand = remoteCommand;
    }

    #endregion

    #region Instance Methods "IBaseRemoteAdapter"

    public override Schema ReadSchema(bool forceRefresh)
    {
      CheckAdapterSettings();

      // A cached schema is returned unless a refresh is forced. When CacheSchema is off, fSchema
      // is never set here, so every call repeats the request.
      if (fSchema != null && !forceRefresh)
        return fSchema;

      SchemaCall.MakeRequest();
      object schemaObj = SchemaCall.ParameterByName(SchemaCall.IncomingSchemaParameter).Value;

      Schema schema = new Schema();

      // A string result is parsed into the new Schema. A result that is neither a string nor a
      // Stream leaves the Schema empty.
      if (schemaObj is string)
        schema.LoadFromString((string)schemaObj);
      else if (schemaObj is System.IO.Stream)
        throw new System.NotImplementedException();

      if (CacheSchema)
        fSchema = schema;

      return schema;
    }

    /// <summary>
    /// tableRequest[i] and tableNames[i] describe the same table. fillMethod receives the table
    /// index, a column map, and the reader for that table.
    /// </summary>
    internal protected override void FetchData(TableRequestInfo[] tableRequest, string[] tableNames, Action<int, int[], IDataReader> fillMethod)
    {
      CheckAdapterSettings();

      // A null array counts as length zero, so both arrays null passes this check, while a count
      // mismatch fails before anything is sent.
      if ((tableRequest == null ? 0 : tableRequest.Length) != (tableNames == null ? 0 : tableNames.Length))
        throw new DAException("Length of Name array should match the Request array");

      EnterCriticalSection(DataAdapterStatus.Filling);
      try
      {
        // Each request asks the server to include schema only when the streamer's readers need it.
        for (int i = 0; i < (tableRequest == null ? 0 : tableRequest.Length); i++)
          tableRequest[i].IncludeSchema = fStreamer.DataReaderNeedsSchema;
        DataRequestCall.ParameterByName(DataRequestCall.OutgoingTableNamesParameter).Value = tableNames;

        bool requestSetted = false;
        // The request array goes to the first parameter whose data type name matches
        // TableRequestInfo[], rather than to a fixed parameter name. If no parameter matches, the
        // call fails before anything is sent.
        string tablesRequestParamName = typeof(TableRequestInfo[]).Name;
        if (DataRequestCall.Parameters != null)
        {
          foreach (var parameter in DataRequestCall.Parameters)
          {
            if (tablesRequestParamName != parameter.DataType.Name)
              continue;

            requestSetted = true;
            parameter.Value = tableRequest;
            break;
          }
        }
        if (!requestSetted)
          throw new DAException("TableRequestInfo parameter not found in the request call");

        DataRequestCall.MakeRequest();

        Binary table = DataRequestCall.ParameterByName(DataRequestCall.IncomingDataParameter).Value as Binary;

        fStreamer.InitializeStreamer(table, StreamerInitialization.ReadFromBeginning);
        try
        {
          // Tables are read in request order, using each table's name to get its reader from the
          // streamer.
          for (int i = 0; i < tableRequest.Length; i++)
          {
            IDataReader rs = fStreamer.GetDataReader(tableNames[i]);

            string[] fieldList = null;
            // Requested field names come either from the V5 name array or from the V7
            // DynamicSelect string split on semicolons.
            if (tableRequest[i] is TableRequestInfoV5)
              fieldList = (tableRequest[i] as TableRequestInfoV5).DynamicSelectFieldNames;
            else if (tableRequest[i] is TableRequestInfoV7)
              fieldList = (tableRequest[i] as TableRequestInfoV7).DynamicSelect?.Split(';');

            // When specific fields were requested, the reader must return exactly that many
            // columns. Otherwise the response does not match and the call fails.
            if ((fieldList?.Length ?? 0) != 0)
              if (rs.FieldCount != (fieldList == null ? 0 : fieldList.Length))
                throw new DAException("Table {0}: Response field list does not match the list of requested fields", tableNames[i]);

            // columns[j] is the reader position of the j-th requested field, or -1 if the name is
            // absent. For example, requested Name;Id against reader columns Id, Name gives [1, 0].
            // With no field list the map is the identity, 0..FieldCount-1.
            int[] columns = new int[rs.FieldCount];
            if ((fieldList == null ? 0 : fieldList.Length) != 0)
            {
              string[] buf = new string[rs.FieldCount];
              for (int j = 0; j < (buf == null ? 0 : buf.Length); j++)
                buf[j] = rs.GetName(j);

              for (int j = 0; j < (columns == null ? 0 : columns.Length); j++)
                columns[j] = Array.IndexOf(buf, fieldList[j]);
            }
            else
            {
              for (int j = 0; j < (columns == null ? 0 : columns.Length); j++)
                columns[j] = j;
            }

            fillMethod(i, columns, rs);
          }
        }
        finally
        {
          fStreamer.FinalizeStreamer();
        }
      }
      finally
      {
        ExitCriticalSection();
      }
    }

    /// <summary>
    /// Validates and assigns the request parameters under the Filling status, as FetchData does. It
    /// then starts the request outside that section and returns a wrapper for EndFetchData.
    /// </summary>
    internal protected override IAsyncResult BeginFetchData(TableRequestInfo[] tableRequest, string[] tableNames, Action<int, int[], IDataReader> fillMethod, AsyncCallback callback, object state)
    {
      
      CheckAdapterSettings();

      if ((tableRequest == null ? 0 : tableRequest.Length) != (tableNames == null ? 0 : tableNames.Length))
        throw new DAException("Length of Name array should match the Request array");

      EnterCriticalSection(DataAdapterStatus.Filling);
      try
      {
        for (int i = 0; i < (tableRequest == null ? 0 : tableRequest.Length); i++)
          tableRequest[i].IncludeSchema = fStreamer.DataReaderNeedsSchema;
        DataRequestCall.ParameterByName(DataRequestCall.OutgoingTableNamesParameter).Value = tableNames;

        bool requestSetted = false;
        string tablesRequestParamName = typeof(TableRequestInfo[]).Name;
        if (DataRequestCall.Parameters != null)
        {
          foreach (var parameter in DataRequestCall.Parameters)
          {
            if (tablesRequestParamName != parameter.DataType.Name)
              continue;

            requestSetted = true;
            parameter.Value = tableRequest;
            break;
          }
        }
        if (!requestSetted)
          throw new DAException("TableRequestInfo parameter not found in the request call");
        
      }
      finally
      {
        ExitCriticalSection();
      }

      // The wrapper carries the fill callback and the table names. The request array stays in
      // DataRequestCall's parameter, and EndFetchData reads it back from there.
      var result = new FetchDataAsyncResult(callback);

      result.FillMethod = fillMethod;
      result.TableNames = tableNames;

      result.AsyncResult = DataRequestCall.BeginMakeRequest(result.Callback, state);

      return result as IAsyncResult;
    }

    internal protected override void EndFetchData(IAsyncResult ar)
    {
      
      // The request is ended inside the try, so the Filling status is left even when ending it
      // throws.
      EnterCriticalSection(DataAdapterStatus.Filling);

      try
      {
        var fetchResult = ar as FetchDataAsyncResult;

        DataRequestCall.EndMakeRequest(fetchResult.AsyncResult);

        // Recovered from the same typed parameter that BeginFetchData filled. If no such parameter
        // exists, it stays null and no table is read.
        TableRequestInfo[] tableRequest = null;

        string tablesRequestParamName = typeof(TableRequestInfo[]).Name;
        if (DataRequestCall.Parameters != null)
        {
          foreach (var parameter in DataRequestCall.Parameters)
          {
            if (tablesRequestParamName != parameter.DataType.Name)
              continue;

            tableRequest = parameter.Value as TableRequestInfo[];
            break;
          }
        }
        String[] tableNames = fetchResult.TableNames;

        Binary table = DataRequestCall.ParameterByName(DataRequestCall.IncomingDataParameter).Value as Binary;

        fStreamer.InitializeStreamer(table, StreamerInitialization.ReadFromBeginning);
        try
        {
          // Unlike FetchData, this loop runs over the recovered request array, so its length
          // decides how many tables are read.
          for (int i = 0; i < (tableRequest == null ? 0 : tableRequest.Length); i++)
          {
            IDataReader rs = fStreamer.GetDataReader(tableNames[i]);

            string[] fieldList = null;
            if (tableRequest[i] is TableRequestInfoV5)
              fieldList = (tableRequest[i] as TableRequestInfoV5).DynamicSelectFieldNames;
            else if (tableRequest[i] is TableRequestInfoV7)
              fieldList = (tableRequest[i] as TableRequestInfoV7).DynamicSelect?.Split(';');

            if ((fieldList?.Length ?? 0) != 0)
              if (rs.FieldCount != (fieldList == null ? 0 : fieldList.Length))
                throw new DAException("For table {0} the field list does not match the list of requested fields", tableNames?[i]);

            int[] columns = new int[rs.FieldCount];
            if ((fieldList == null ? 0 : fieldList.Length) != 0)
            {
              string[] buf = new string[rs.FieldCount];
              for (int j = 0; j < (buf == null ? 0 : buf.Length); j++)
                buf[j] = rs.GetName(j);

              for (int j = 0; j < (columns == null ? 0 : columns.Length); j++)
                columns[j] = Array.IndexOf(buf, fieldList[j]);
            }
            else
            {
              for (int j = 0; j < (columns == null ? 0 : columns.Length); j++)
                columns[j] = j;
            }

            fetchResult.FillMethod(i, columns, rs);
          }
        }
        finally
        {
          fStreamer.FinalizeStreamer();
        }
      }
      finally
      {
        ExitCriticalSection();
      }
      
    }
    #endregion

    #region Implementation of "IBaseRemoteDataAdapter"
    /// <summary>
    /// Resets all three request objects to their default method and parameter setup.
    /// </summary>
    public void SetupDefaultRequests()
    {
      SchemaCall.SetupDefaultRequest();
      DataRequestCall.SetupDefaultRequest();
      DataUpdateCall.SetupDefaultRequest();
    }

    /// <summary>
    /// Login to the DataService using the login string built from <see cref="LoginString"/>, or from <see cref="UserName"/> and <see cref="Password"/>.
    /// </summary>
    /// <returns>true if logging in succeeded; otherwise, false.</returns>
    public bool Login()
    {
      // The login events run here, so handlers can supply or change the string before it is sent.
      string loginStr = GetLoginString();
      return Login(loginStr);
    }

    /// <summary>
    /// Login to the DataService using the login string that was passed in.
    /// </summary>
    /// <returns>true if logging in succeeded; otherwise, false.</returns>
    public bool Login(string loginString)
    {
      CheckLoginServiceSettings();

      // A new proxy is created for each call, using the current RemoteService and login service
      // name. IsLoggedIn takes whatever LoginEx returns.
      var svc = new BaseLoginService_Proxy(RemoteService as IRemoteService, fLoginServiceName) as IBaseLoginService;

      fIsLoggedIn = svc.LoginEx(loginString);

      return fIsLoggedIn;
    }

    /// <summary>
    /// Login to the DataService using the username and password that was passed in.
    /// </summary>
    /// <returns>true if logging in succeeded; otherwise, false.</returns>
    public bool Login(string username, string password)
    {
      // Builds the quoted string directly from these arguments, without raising the login events
      // or changing the stored credentials.
      string loginStr = GetLoginString(username, password);
      return Login(loginStr);

    }
    /// <summary>
    /// Starts an asynchronous login using the login string built from <see cref="LoginString"/>, or from <see cref="UserName"/> and <see cref="Password"/>.
    /// </summary>
    public IAsyncResult BeginLogin(AsyncCallback callback, object state)
    {
      // The login events run when Begin is called, not when the call completes.
      string loginStr = GetLoginString();
      return BeginLogin(loginStr, callback, state);

    }

    /// <summary>
    /// Starts an asynchronous login using the login string that was passed in.
    /// </summary>
    public IAsyncResult BeginLogin(string loginString, AsyncCallback callback, object state)
    {
      CheckLoginServiceSettings();

      var svc = new BaseLoginService_AsyncProxy(RemoteService as IRemoteService, fLoginServiceName) as IBaseLoginService_Async;

      // The proxy is stored in the result because EndLogin must finish the call on it.
      var result = new LoginAsyncResult(callback, svc);

      result.AsyncResult = svc.BeginLoginEx(loginString, result.Callback, state);

      return result as IAsyncResult;
    }

    /// <summary>
    /// Starts an asynchronous login using the username and password that was passed in.
    /// </summary>
    public IAsyncResult BeginLogin(string username, string password, AsyncCallback callback, object state)
    {
      string loginStr = GetLoginString(username, password);
      return BeginLogin(loginStr, callback, state);
    }

    public bool EndLogin(IAsyncResult ar)
    {
      // ar must be the LoginAsyncResult from BeginLogin. The value returned by EndLoginEx is
      // passed back without updating IsLoggedIn.
      var result = ar as LoginAsyncResult;

      return result.Service.EndLoginEx(result.AsyncResult);
    }

    public void Logout()
    {
      CheckLoginServiceSettings();

      var svc = new BaseLoginService_Proxy(RemoteService as IRemoteService, fLoginServiceName) as IBaseLoginService;

      // IsLoggedIn is cleared only after the service call returns. If Logout throws, the flag
      // keeps its previous value.
      svc.Logout();

      fIsLoggedIn = false;
    }

    public IAsyncResult BeginLogout(AsyncCallback callback, object state)
    {
      CheckLoginServiceSettings();

      var svc = new BaseLoginService_AsyncProxy(RemoteService as IRemoteService, fLoginServiceName) as IBaseLoginService_Async;

      var result = new LoginAsyncResult(callback, svc);

      result.AsyncResult = svc.BeginLogout(result.Callback, state);

      return result as IAsyncResult;
    }

    public void EndLogout(IAsyncResult ar)
    {
      var result = ar as LoginAsyncResult;
      result.Service.EndLogout(result.AsyncResult);

      // As in Logout, the flag is cleared only once EndLogout has returned without throwing.
      fIsLoggedIn = false;
    }
    #endregion


    /// <summary>
    /// Carries what EndFetchData needs besides the inner async result: the table names used to get
    /// readers, and the caller's fill callback.
    /// </summary>
    private class FetchDataAsyncResult : BaseDataAdapter.AsyncResultWrapper
    {

      private String[] fTableNames;
      private Action<int, int[], IDataReader> fFillMethod;

      public String[] TableNames { get { return fTableNames; } set { fTableNames = value; } }
      public Action<int, int[], IDataReader> FillMethod { get { return fFillMethod; } set { fFillMethod = value; } }


      public FetchDataAsyncResult(System.AsyncCallback cb)
        : base(cb)
      {

      }
    }
  }
}
