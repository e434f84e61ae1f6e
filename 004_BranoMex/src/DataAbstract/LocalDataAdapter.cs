/*
 * Fills DataTables and posts deltas by calling a service object in the same process instead of
 * going over a channel. The adapter lazily obtains that service through LDAHelper, which finds an
 * engine type in a server assembly by reflection and calls its static acquire and release methods.
 * An instance the adapter acquired itself is released when it is replaced, when ServiceName
 * changes, or on Dispose. Fill requests build per-table request objects and hand the service a
 * private LocalDataStreamer, which copies rows from each data reader straight into the matching
 * destination table. Every service call first passes ValidateSettings, which also triggers the
 * lazy acquisition.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Data.Common;
using System.Reflection;

using BranoMex.SDK;
using BranoMex.SDK.Types;
using BranoMex.Common.Collections;

using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Utils;
using BranoMex.DataAbstract.Compatibility;
using BranoMex.DataAbstract.Compression;
using BranoMex.DataAbstract.Server;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract {
  /// <summary>
  /// The LocalDataAdapter works just like RemoteDataAdapter, but it directly accesses the DataAbstract Server Local Service (DASLS) in your host process - without remoting or networking.
  /// </summary>
  [LicenseProvider(typeof(ROLicenseProvider))]
  [ToolboxBitmap(typeof(RemoteDataAdapter), "Glyphs.RemoteDataAdapter.bmp")]
  public class LocalDataAdapter: DataAdapter {

    /// <summary>
    /// Creates a new LocalDataAdapter instance.
    /// </summary>
    public LocalDataAdapter()
      : base(false) {
    }

    /// <summary>
    /// Designer constructor
    /// </summary>
    public LocalDataAdapter(IContainer container)
      : base(container) {
    }
	
    /// <summary>
    /// Creates a new instance of LocalDataAdapter, and connects it to the service name indicated.
    /// </summary>
    /// <param name="serviceName">Local service name to connect to.</param>
    public LocalDataAdapter(string serviceName)
      : base(true) {
      ServiceName = serviceName;
    }

    /// <summary>
    /// Chaining to the name constructor only stores the name. The service is acquired on first use
    /// of ServiceInstance, so the session ID set here is already in place when LDAHelper.Acquire
    /// receives it.
    /// </summary>
    public LocalDataAdapter(string serviceName, Guid sessionId)
      : this(serviceName) {
      this.fSessionID = sessionId;
    }

    /// <summary>
    /// Creates a new instance of LocalDataAdapter, and connects it to a provided service instance.
    /// </summary>
    /// <param name="serviceInstance">Service instance to connect to.</param>
    public LocalDataAdapter(IDataAbstractLocalServiceAccess serviceInstance)
      : base(true) {
      ServiceInstance = serviceInstance;
    }

    IDataAbstractLocalServiceAccess fServiceInstance;
    /// <summary>
    /// True only while fServiceInstance came from LDAHelper.Acquire; an instance assigned from
    /// outside is never released by this class.
    /// </summary>
    bool fServiceInstanceNeedsRelease;
    /// <summary>
    /// The service instance this LocalDataAdapter will use to access the database.<p></p>
    /// If this is not set, <see cref="LocalDataAdapter.ServiceName">ServiceName</see> will be used to acquire the instance.
    /// </summary>
    [Browsable(false)]
    public IDataAbstractLocalServiceAccess ServiceInstance {
      get {
        // Acquisition is skipped at design time so the designer never reaches for the server
        // engine; the getter then returns null and ValidateSettings throws on any data call.
        if (fServiceInstance == null) {
          if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            return null;
          if (DesignMode)
            return null;
          fServiceInstance = LDAHelper.Acquire(fSessionID, ServiceName);
          fServiceInstanceNeedsRelease = true;
        }
        return fServiceInstance;
      }
      set {
        // Only an instance this adapter acquired goes back through LDAHelper.Release, using the
        // current session ID and service name; after null is assigned, the next getter call
        // acquires afresh.
        if (fServiceInstanceNeedsRelease && (fServiceInstance != null))
          LDAHelper.Release(fSessionID, ServiceName, fServiceInstance);
        fServiceInstance = value;
        fServiceInstanceNeedsRelease = false;
      }
    }

    private string fServiceName = "";
    /// <summary>
    /// The local service name this LocalDataAdapter will attempt to connect with.
    /// </summary>
    [Category("Communication")]
    public string ServiceName {
      get { return fServiceName; }
      set {
        // Clearing the instance before the name changes means the release call still receives the
        // old name under which the instance was acquired.
        ServiceInstance = null;
        fServiceName = value;
      }
    }


    Guid fSessionID;
    /// <summary>
    /// Hide this in the designer
    /// </summary>
    [Browsable(false)]
    public Guid SessionID {
      get { return fSessionID; }
      set { fSessionID = value; }
    }

    /// <summary>
    /// Reading ServiceInstance here is what acquires the service on first use, so every operation
    /// that starts with this check connects lazily. When ServiceName is empty, the message adds a
    /// hint to set it.
    /// </summary>
    void ValidateSettings() {
      if (ServiceInstance == null) {
        string msg = "ServiceInstance is not assigned.";
        if (string.IsNullOrEmpty(ServiceName))
          msg += " Please specify ServiceName property on the LocalDataAdapter component.";
        throw new DAException(msg);
      }
    }

    public event EventHandler<RemoteDataAdapterFillDataSetEventArgs> BeforeFillDataSet;

    public event EventHandler<RemoteDataAdapterFillDataSetEventArgs> AfterFillDataSet;

    /// <summary>
    /// This event will be fired before a DataSet is updated.
    /// </summary>
    public event EventHandler<RemoteDataAdapterDataSetEventArgs> BeforeUpdateDataSet;

    /// <summary>
    /// This event will be fired after a DataSet was updated.
    /// </summary>
    public event EventHandler<RemoteDataAdapterDataSetEventArgs> AfterUpdateDataSet;

    public event EventHandler<RemoteDataAdapterDataTableEventArgs> BeforeFillDataTable;

    public event EventHandler<RemoteDataAdapterDataTableEventArgs> AfterFillDataTable;

    /// <summary>
    /// This event will be fired before a Delta is merged into a DataTable.
    /// </summary>
    public event EventHandler<RemoteDataAdapterDataTableDeltaEventArgs> BeforeMergeDelta;

    /// <summary>
    /// This event will be fired after a Delta was merged into a DataTable.
    /// </summary>
    public event EventHandler<RemoteDataAdapterDataTableDeltaEventArgs> AfterMergeDelta;

    /// <summary>
    /// This event will be fired after the schema of a DataTable was filled.
    /// </summary>
    public event EventHandler<RemoteDataAdapterDataTableEventArgs> AfterFillDataTableSchema;

    /// <summary>
    /// This event will be fired when one or more DeltaChange records were not propagated to the backend. This event is optional but highly recommended safety net for your applications.
    /// </summary>
    public event EventHandler<RemoteDataAdapterUpdateFailureEventArgs> UpdateFailure;

    /// <summary>
    /// Each Do* override raises its event only when a handler is attached, passing this adapter
    /// both as sender and inside the event arguments.
    /// </summary>
    protected override void DoAfterFillDataTableSchema(DataSet dataset, DataTable table) {
      if (AfterFillDataTableSchema != null)
        AfterFillDataTableSchema(this, new RemoteDataAdapterDataTableEventArgs(this, dataset, table));
    }

    protected override void DoAfterMergeDelta(DataTable table, Delta delta) {
      if (AfterMergeDelta != null)
        AfterMergeDelta(this, new RemoteDataAdapterDataTableDeltaEventArgs(this, table, delta));
    }

    protected override void DoAfterUpdateDataSet(DataSet dataset) {
      if( AfterUpdateDataSet!=null )
        AfterUpdateDataSet(this, new RemoteDataAdapterDataSetEventArgs(this, dataset));
    }

    protected override void DoBeforeMergeDelta(DataTable table, Delta delta) {
      if (BeforeMergeDelta != null)
        BeforeMergeDelta(this, new RemoteDataAdapterDataTableDeltaEventArgs(this, table, delta));
    }

    protected override void DoBeforeUpdateDataSet(DataSet dataset) {
      if( BeforeUpdateDataSet!=null )
        BeforeUpdateDataSet(this, new RemoteDataAdapterDataSetEventArgs(this, dataset));
    }

    protected override void DoAfterUpdateFailure(DataSet dataset, string[] tableNames, List<DeltaChange> changes, string failureMessage) {
      if (UpdateFailure != null)
        UpdateFailure(this, new RemoteDataAdapterUpdateFailureEventArgs(this, dataset, tableNames, changes, failureMessage));
    }

    /// <summary>
    /// Clearing ServiceInstance releases an acquired service through the property setter; an
    /// assigned one is just dropped.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing)
        ServiceInstance = null;
    }

    #region Async Read\Updated Methods
    /// <summary>
    /// Created on the first BeginInternalUpdate and reused afterwards; EndInternalUpdate relies on
    /// it, so it must only receive a result returned by BeginInternalUpdate.
    /// </summary>
    Action<Delta[]> fUpdateDelegate;
    protected override IAsyncResult BeginInternalUpdate(Delta[] deltas, AsyncCallback cb, object state) {
      if (fUpdateDelegate == null) {
        fUpdateDelegate = new Action<Delta[]>(InternalUpdate);
      }
      // BeginInvoke runs InternalUpdate asynchronously, and the callback and state reach the
      // caller through the returned IAsyncResult.
      return fUpdateDelegate.BeginInvoke(deltas, cb, state);
    }

    protected override void EndInternalUpdate(IAsyncResult ar) {
      fUpdateDelegate.EndInvoke(ar);
    }
    #endregion

    protected override void CheckReferences() {
    }

    protected override void CheckAdapterSettings() {
      ValidateSettings();
    }

    protected override int InternalExecuteCommand(string commandName, DataParameter[] inputParameters, out DataParameter[] outputParameters) {
      ValidateSettings();
      return ServiceInstance.ExecuteCommandEx(commandName, inputParameters, out outputParameters);
    }

    protected override void InternalFillSchema(DataSet dataset, Binary schema, string[] tableNames) {
      throw new NotSupportedException();
    }

    protected override void InternalUpdate(Delta[] deltas) {
      ValidateSettings();

      // The status is entered before the service call, and the finally block always leaves it,
      // even when UpdateData throws.
      EnterCriticalSection(DataAdapterStatus.Updating);
      try {
        NamedObjectCollection<Delta> deltasCollection = new NamedObjectCollection<Delta>();
        // A null deltas array yields an empty collection, which is still sent to UpdateData.
        for (int i = 0; i != (deltas?.Length ?? 0); ++i)
          deltasCollection.Add(deltas[i]);

        ServiceInstance.UpdateData(deltasCollection);
      }
      finally {
        ExitCriticalSection();
      }
    }

    protected override Binary ReadStreamerSchema() {
      ValidateSettings();
      // The schema is requested with a null name, and the service's result is wrapped in a Binary
      // for the base class.
      return new Binary(ServiceInstance.GetSchema(null));
    }

    protected override void SendFillRequest(
          DataSet dataset,
          string[] tableNames,
          TableRequestInfo[] tableRequests,
          WhereExpression[] whereClauses,
          bool applySchema,
          IList<string> tablesThatNeedSchema) {
      ValidateSettings();

      // tableNames must not be null. Each name is resolved in the DataSet, and a missing table is
      // added under that name, so destTables lines up index by index with tableNames.
      DataTable[] destTables = new DataTable[tableNames.Length];
      for (int i = 0; i != tableNames.Length; ++i) {
        string tableName = tableNames[i];
        DataTable dataTable = dataset.Tables[tableName];
        if (dataTable == null)
          dataTable = dataset.Tables.Add(tableName);
        destTables[i] = dataTable;
      }

      // Schema is needed when applySchema is set for all tables or when at least one table is
      // listed in tablesThatNeedSchema.
      bool forceNeedSchema = applySchema || (tablesThatNeedSchema.Count > 0);
      bool forceWhereClause = false;
      if (!forceWhereClause)
        forceWhereClause = DynamicSelect;
      if (!forceWhereClause)
        forceWhereClause = (whereClauses != null);
      // Default requests are built only when the caller gave none and something must be sent. The
      // V5 type is chosen whenever a where clause or dynamic select is in play, since only it
      // carries WhereClause and DynamicSelectFieldNames. MaxRecords -1 means no row limit, because
      // the streamer only stops at maxRowCount when that value is above -1.
      if ((tableRequests == null) && (forceWhereClause || forceNeedSchema)) {
        tableRequests = forceWhereClause ? new TableRequestInfoV5[tableNames?.Length ?? 0] : new TableRequestInfo[tableNames?.Length ?? 0];
        for (int i = 0; i != tableNames.Length; ++i) {
          tableRequests[i] = forceWhereClause ? new TableRequestInfoV5() : new TableRequestInfo();
          tableRequests[i].MaxRecords = -1;
          // Dynamic select asks only for writable columns: for a table with a read-only ID and
          // writable Name and Price, the list is Name, Price.
          if (DynamicSelect) {
            DataTable dt = dataset.Tables[tableNames[i]];
            List<string> fieldNames = new List<string>();
            for (int j = 0; j != dt.Columns.Count; ++j) {
              if (!dt.Columns[j].ReadOnly)
                fieldNames.Add(dt.Columns[j].ColumnName);
            }

            ((TableRequestInfoV5)tableRequests[i]).DynamicSelectFieldNames = fieldNames.ToArray();
          }
        }
      }

      if (tableRequests != null) {
        for (int i = 0; i != tableNames.Length; ++i) {
          // IncludeSchema is true for every table when applySchema is set; otherwise it is true
          // only for tables named in tablesThatNeedSchema. With applySchema false and the list
          // holding Orders, Orders gets true and Customers gets false.
          tableRequests[i].IncludeSchema = !applySchema&&(tablesThatNeedSchema.IndexOf(tableNames[i])>-1)||applySchema;
          // whereClauses is read in parallel with tableNames, and a null entry clears the clause
          // for that table.
          if (whereClauses != null) {
            var tr = (tableRequests[i] as TableRequestInfoV5);
            var wc = whereClauses[i];
            tr.WhereClause = (wc == null) ? null : wc.ToXmlNode();
          }
        }
      }

      // The streamer holds the destination tables, and the service pushes each table's data reader
      // into it while GetData runs.
      LocalDataStreamer ds = new LocalDataStreamer(destTables, applySchema);
      ServiceInstance.GetData(tableNames, tableRequests, ds);
    }

    /// <summary>
    /// Follows the multi-table overload for a single table: a request is built only when a where
    /// clause, dynamic select or applySchema calls for one.
    /// </summary>
    protected override void SendFillRequest(DataTable table, TableRequestInfo tableRequest, WhereExpression whereClause, bool applySchema) {
      ValidateSettings();

      bool forceWhereClause = false;
      forceWhereClause = DynamicSelect;
      if (!forceWhereClause)
        forceWhereClause = (whereClause != null);

      if ((tableRequest == null) && (forceWhereClause || applySchema)) {
        tableRequest = forceWhereClause ? new TableRequestInfoV5() : new TableRequestInfo();
        tableRequest.MaxRecords = -1;
        if (DynamicSelect) {
          List<string> fieldNames = new List<string>();
          for (int i = 0; i != table.Columns.Count; ++i) {
            if (!table.Columns[i].ReadOnly)
              fieldNames.Add(table.Columns[i].ColumnName);
          }

          ((TableRequestInfoV5)tableRequest).DynamicSelectFieldNames = fieldNames.ToArray();
        }
      }

      // The where clause is attached only when both a request and a clause exist; a null clause
      // leaves the request's existing WhereClause untouched.
      if ((tableRequest != null) && (whereClause != null))
        (tableRequest as TableRequestInfoV5).WhereClause = whereClause.ToXmlNode();

      LocalDataStreamer ds = new LocalDataStreamer(new DataTable[] { table }, applySchema);
      // When no request was built, the service receives an array holding a single null request.
      ServiceInstance.GetData(new string[] { table.TableName }, new TableRequestInfo[] { tableRequest }, ds);
    }

    /// <summary>
    /// Instead of encoding rows into a stream, loads each reader the service writes straight into
    /// one of the given tables, matched by name. Every read operation, as well as schema and delta
    /// writing, throws NotSupportedException.
    /// </summary>
    private class LocalDataStreamer : DataStreamer {
      IList<DataTable> fDataTables;
      bool fApplySchema;

      public LocalDataStreamer(DataTable[] tables, bool applySchema) {
        fDataTables = new List<DataTable>(tables);
        fApplySchema = applySchema;
      }

      /// <summary>
      /// Builds the field list for one table, dropping calculated fields. When fieldNames is
      /// non-empty, only fields named in it (ignoring case) are kept. MapToFieldIndex starts as the
      /// field's position in the full schema, counting skipped fields, and
      /// InternalWriteDataReaderData later replaces it with the reader column.
      /// </summary>
      protected override DataForAppend InternalBeginWriteDataReader(SchemaDataTable tableSchema, string[] fieldNames, int maxRecords, bool includeSchema) {
        List<FieldInfo> fieldsList = new List<FieldInfo>();
        int i = -1;
        if (tableSchema.Fields != null)
          foreach (SchemaField sf in tableSchema.Fields) {
            ++i;
            if (sf.Calculated)
              continue;
            if ((fieldNames != null) && (fieldNames.Length > 0) && (!ContainsName(fieldNames, sf.Name)))
              continue;
            FieldInfo fieldInfo = new FieldInfo();
            fieldInfo.FieldName = sf.Name;
            fieldInfo.FieldDataType = sf.DataType;
            fieldInfo.FieldSize = sf.Size;
            fieldInfo.MapToFieldIndex = i;
            fieldsList.Add(fieldInfo);
          }

        DataForAppend data = new DataForAppend();
        data.TableSchema = tableSchema;
        // CountOfRecordsPosition is non-zero only when schema was requested;
        // InternalWriteDataReaderData treats a non-zero value as a signal to apply the schema to
        // the destination table.
        data.CountOfRecordsPosition = !includeSchema ? 0 : 1;
        data.RecordCount = 0;
        data.MaxRowCount = maxRecords;
        data.EndDataPosition = -1;
        data.FieldsInfo = fieldsList.ToArray();

        return data;
      }

      protected override int InternalEndWriteDataReader(DataForAppend data) {
        return default(int);
      }

      protected override IDataReader InternalGetDataReader(StreamElementInfo element) {
        throw new NotSupportedException();
      }

      protected override void InternalFinalizeStreamer() {
      }

      protected override void InternalInitializeStreamer(System.IO.Stream source, StreamerInitialization mode) {
      }

      protected override void InternalReadDataTable(StreamElementInfo element, DataTable destination, bool applySchema, bool loadRecords) {
        throw new NotSupportedException();
      }

      protected override SchemaDataTable InternalReadDataTableSchema(string tableName) {
        throw new NotSupportedException();
      }

      protected override void InternalReadDelta(StreamElementInfo element, Delta destination) {
        throw new NotSupportedException();
      }

      protected override void InternalWriteDataReader(IDataReader dataReader, SchemaDataTable tableSchema, string[] fieldNames, int maxRecords, bool includeSchema, SchemaColumnMappingCollection columnMappings) {
        // Begins, writes and ends in one pass for a single, non-union reader, so unionSourceIndex
        // is -1.
        DataForAppend da = InternalBeginWriteDataReader(tableSchema, fieldNames, maxRecords, includeSchema);
        InternalWriteDataReaderData(dataReader, columnMappings, da, -1);
        InternalEndWriteDataReader(da);
      }

      protected override void InternalWriteDataReader(IDataReader dataReader, SchemaDataTable tableSchema, int maxRecords, bool includeSchema) {
        InternalWriteDataReader(dataReader, tableSchema, null, maxRecords, includeSchema, null);
      }

      protected override int InternalWriteDataReaderData(IDataReader dataReader, SchemaColumnMappingCollection columnMappings, DataForAppend data, int unionSourceIndex) {
        // Resolves each field to a reader column, finds the destination table, then copies rows.
        // RecordCount is read from data and written back to it, so successive calls with the same
        // data, one per union source, share one count and one MaxRowCount limit.
        int recordCount = data.RecordCount;
        int maxRowCount = data.MaxRowCount;
        FieldInfo[] fieldsInfo = data.FieldsInfo;
        bool specialRecordsCountPosition = (0 != data.CountOfRecordsPosition);

        SchemaColumnMappingCollection unionColumnMappings = null;
        bool isUnionSource = data.TableSchema is SchemaUnionDataTable;
        if (data.TableSchema != null) {
          if (isUnionSource) {
            SchemaUnionSourceTable unionSourceTable = ((SchemaUnionDataTable)data.TableSchema).SourceTables[unionSourceIndex];
            unionColumnMappings = unionSourceTable.ColumnMappings;
          }

          string[] readerFieldsNames = new string[dataReader.FieldCount];
          for (int rfIndex = 0; rfIndex != dataReader.FieldCount; ++rfIndex)
            readerFieldsNames[rfIndex] = dataReader.GetName(rfIndex);

          for (int fIndex = 0; fIndex != (fieldsInfo?.Length ?? 0); ++fIndex) {
            string fieldName = fieldsInfo[fIndex].FieldName;
            // The @SourceTable field has no reader column; its value is the union source index,
            // set on each row below.
            if (isUnionSource && (fieldName == "@SourceTable"))
              continue;
            string mappedFieldName = fieldName;
            // Names resolve in two steps: the union source mapping turns the field into that
            // source's table field, then the column mapping turns the result into its SQL origin.
            // For example, field CustName mapped to SQL origin c_name matches a reader column
            // named C_NAME, since the comparison ignores case.
            if (isUnionSource && (unionColumnMappings != null)) {
              SchemaColumnMapping unionMapping = unionColumnMappings.FindItem(mappedFieldName);
              if (unionMapping != null)
                mappedFieldName = unionMapping.TableField;
            }

            if (columnMappings != null) {
              SchemaColumnMapping mapping = columnMappings.FindItem(mappedFieldName);
              if (mapping != null)
                mappedFieldName = mapping.SQLOrigin;
            }

            // Reset before the search, so a field with no matching reader column ends at -1
            // instead of keeping its schema position.
            fieldsInfo[fIndex].MapToFieldIndex = -1;
            for (int readerFieldIndex = 0; readerFieldIndex != readerFieldsNames.Length; ++readerFieldIndex) {
              if (string.Equals(readerFieldsNames[readerFieldIndex], mappedFieldName, StringComparison.OrdinalIgnoreCase)) {
                fieldsInfo[fIndex].MapToFieldIndex = readerFieldIndex;
                break;
              }
            }
          }
        }

        DataTable destTable = null;
        for (int dtIndex = 0; dtIndex != fDataTables.Count; ++dtIndex) {
          DataTable dt = fDataTables[dtIndex];
          if (dt == null)
            continue;

          // The destination is the first non-null table whose name equals the schema table name,
          // ignoring case; if none is found, DAException is raised.
          if (string.Equals(dt.TableName, data.TableSchema.Name, StringComparison.OrdinalIgnoreCase)) {
            destTable = dt;
            break;
          }

        }
        if (destTable == null)
          throw new DAException("LDA: Destination data table not found: " + data.TableSchema.Name);

        // Schema is applied when the streamer was created with applySchema or when this table's
        // request included schema.
        if (fApplySchema || specialRecordsCountPosition)
          DataSetUtils.ApplyDataTableSchema(destTable, data.TableSchema);

        object[] values = new object[destTable.Columns.Count];

        // BeginLoadData suspends notifications, index maintenance and constraints while rows load;
        // the finally block restores them even if reading throws.
        destTable.BeginLoadData();
        try {
          // Rows are read until the reader ends or recordCount reaches maxRowCount, and -1
          // disables the limit. With maxRowCount 2 and one row already loaded from an earlier
          // union source, only one more row is added.
          while (dataReader.Read() && !((maxRowCount > -1) && (recordCount >= maxRowCount))) {
            // Cleared on each row, so a column with no matching field loads as null instead of
            // keeping the previous row's value.
            for (int i = 0; i != values?.Length; ++i)
              values[i] = null;
            for (int fIndex = 0; fIndex != (fieldsInfo?.Length ?? 0); ++fIndex) {
              FieldInfo fi = fieldsInfo[fIndex];
              if (fi.FieldDataType == DataType.Unknown)
                continue;
              // values is indexed by the destination column whose name matches the field; fields
              // without such a column are skipped. MapToFieldIndex is the reader column, and -1 here (no
              // matching reader column) makes GetValue fail.
              int destIndex = destTable.Columns.IndexOf(fi.FieldName);
              if (destIndex < 0)
                continue;
              values[destIndex] = dataReader.GetValue(fi.MapToFieldIndex);
            }
            // For a union table, the last destination column receives the source index, so that
            // column has to be last in the table.
            if (isUnionSource)
              values[values.Length - 1] = unionSourceIndex;

            // Passing true to LoadDataRow accepts changes, so loaded rows are Unchanged. When the
            // table has a primary key, a row with the same key is updated instead of added.
            destTable.LoadDataRow(values, true);
            ++recordCount;
          }
        }
        finally {
          destTable.EndLoadData();
        }

        // Written back so the next call for another union source continues the count.
        data.RecordCount = recordCount;

        return recordCount;
      }

      protected override void InternalWriteDataTableSchema(SchemaDataTable tableSchema, string[] fieldNames) {
        throw new NotSupportedException();
      }

      protected override void InternalWriteDelta(Delta delta, bool dynamicSelect) {
        throw new NotSupportedException();
      }

      public override StreamType StreamType {
        get {
          return StreamType.Binary;
        }
      }

      /// <summary>
      /// Case-insensitive membership test; a null array contains nothing.
      /// </summary>
      private bool ContainsName(string[] arr, string item) {
        for (int i = 0; i != (arr?.Length ?? 0); ++i) {
          if (string.Equals(arr[i], item, StringComparison.OrdinalIgnoreCase))
            return true;
        }

        return false;
      }

    }

    /// <summary>
    /// Reported as false, consistent with ReadSchema, which receives the schema from the service as
    /// an XML string.
    /// </summary>
    protected override bool GetSchemaResultIsBinary {
      get { return false; }
    }

    /// <summary>
    /// Retrieves the data schema from the server. This is used by <see cref="ClientDataAdapter.Fill">Fill</see> and <see cref="ClientDataAdapter.FillSchema">FillSchema</see>, but it can also be called directly if needed.
    /// </summary>
    /// <param name="forceRefresh">If <c>false</c> and CacheSchema is active, returns the cached schema. If <c>true</c>, always reads the schema from the server.<p></p>
    /// If <c>CacheSchema</c> is inactive, <c>forceRefresh</c> has no effect.</param>
    /// <seealso cref="CacheSchema"/>
    public override BranoMex.DataAbstract.Schema.Schema ReadSchema(bool forceRefresh) {
      // A cached schema is returned without touching the service. Otherwise the settings are
      // validated and the service is asked for the schema with an empty name.
      if (CacheSchema && (fSchema != null) && !forceRefresh)
        return fSchema;

      ValidateSettings();

      string schemaStr = ServiceInstance.GetSchema("");

      BranoMex.DataAbstract.Schema.Schema schema = new BranoMex.DataAbstract.Schema.Schema();
      (new BranoMex.Common.Xml.AdvancedXmlSerializer()).DeserializeXml(schema, schemaStr);

      // Stored even when CacheSchema is off, so turning caching on later returns this copy.
      fSchema = schema;
      return schema;
    }

  }

  public static class LDAHelper {
    static Type fType;
    /// <summary>
    /// Runs once, before LDAHelper is first used, scanning the current domain for assemblies named
    /// BranoMex.DataAbstract.Server. The first one found is kept, and a later one replaces it while
    /// the kept one's version differs from this assembly's version. Any assembly whose name cannot
    /// be read is skipped.
    /// </summary>
    static LDAHelper() {
      Assembly coreServerAssembly = null;
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
        try {
          if (assembly.GetName().Name == "BranoMex.DataAbstract.Server") {
            if (coreServerAssembly == null) {
              coreServerAssembly = assembly;
              continue;
            }

            if (coreServerAssembly.GetName().Version != typeof(LDAHelper).Assembly.GetName().Version)
              coreServerAssembly = assembly;
          }
        }
        catch (Exception) {
        }
      }

      // When no match is loaded, the load uses this assembly's own name with only the simple name
      // changed, so version, culture and public key token must match.
      if (coreServerAssembly == null) {
        var an = typeof(LDAHelper).Assembly.GetName();
        an.Name = "BranoMex.DataAbstract.Server";
        coreServerAssembly = System.Reflection.Assembly.Load(an);
      }

      // Passing true for throwOnError makes a missing Engine type fail the static constructor, so
      // every later use of LDAHelper raises TypeInitializationException.
      fType = coreServerAssembly.GetType("BranoMex.DataAbstract.Server.Engine", true, false);
    }

    /// <summary>
    /// Calls the engine's public static AcquireLocalService by reflection, passing the service name
    /// and session ID. A TargetInvocationException is unwrapped so callers see the exception the
    /// engine threw.
    /// </summary>
    public static IDataAbstractLocalServiceAccess Acquire(Guid sessionId, string serviceName) {
      try {
        return (IDataAbstractLocalServiceAccess)fType.InvokeMember(
          "AcquireLocalService",
          BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod,
          null,
          null,
          new object[] { serviceName, sessionId }
        );
      }
      catch (TargetInvocationException e) {
        throw e.InnerException;
      }
    }

    /// <summary>
    /// Calls ReleaseLocalService with the instance and the session ID; serviceName is not passed to
    /// the engine. Exceptions are unwrapped as in Acquire.
    /// </summary>
    public static void Release(Guid sessionId, string serviceName, IDataAbstractLocalServiceAccess service) {
      try {
        fType.InvokeMember(
          "ReleaseLocalService",
          BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod,
          null,
          null,
          new object[] { service, sessionId }
        );
      }
      catch (TargetInvocationException e) {
        throw e.InnerException;
      }
    }
  }

}
