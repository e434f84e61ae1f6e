/*
 * Binds a DataAdapter to a remote data service, so it can fill DataSets and single DataTables,
 * read the schema, send row deltas back, run named server commands, and log in and out. Each round
 * trip goes through one of three request objects (schema, data request, data update), all pointed
 * at the adapter's RemoteService. The DataStreamer encodes and decodes every payload.
 * CheckAdapterSettings supplies a default RemoteService from TargetUrl and a default
 * Bin2DataStreamer when either is missing. TargetUrl and RemoteService clear each other when
 * assigned, and so do LoginString and UserName/Password.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;

using BranoMex.SDK.Types;
using BranoMex.SDK;

using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;

namespace BranoMex.DataAbstract
{
	[LicenseProvider(typeof(ROLicenseProvider))]
	[ToolboxBitmap(typeof(RemoteDataAdapter), "Glyphs.RemoteDataAdapter.bmp")]
	public class RemoteDataAdapter : DataAdapter, IBaseRemoteDataAdapter
	{
		#region Private fields

		RemoteService fRemoteService;
		/// <summary>
		/// Holds the URL until a RemoteService is assigned; the RemoteService setter nulls it,
		/// including the assignment made inside CheckAdapterSettings.
		/// </summary>
		string fTargetUrl;
		string fLoginString;
		string fUserName;
		string fPassword;
		SchemaRequest fSchemaCall;
		DataUpdateRequest fDataUpdateCall;
		DataRequestRequest fDataRequestCall;
		/// <summary>
		/// Command proxy bound to ExecuteCommandEx; it gets the adapter's current RemoteService
		/// just before each execution instead of at creation.
		/// </summary>
		RemoteCommand _remoteCommand;
		/// <summary>
		/// Stays null until assigned or until CheckAdapterSettings creates the default streamer;
		/// every read and write here goes through this one instance.
		/// </summary>
		DataStreamer fDataStreamer;
		string fLoginServiceName;
		string fDataServiceName;
		/// <summary>
		/// Set from the result of LoginEx and cleared by Logout; nothing else in this class reads
		/// it.
		/// </summary>
		bool fIsLoggedIn;

		#endregion


		#region Properties

		[Category("Communication")]
		public RemoteService RemoteService
		{
			// Pushes the new service into all three request objects, so schema, fill and update
			// calls share one endpoint. The TargetUrl setter only nulls the field and does not
			// touch the request objects.
			set
			{ // remove cached target uri
				fTargetUrl = null;
				fRemoteService = value;
				DataRequestCall.RemoteService = fRemoteService;
				DataUpdateCall.RemoteService = fRemoteService;
				SchemaCall.RemoteService = fRemoteService;
			}
			get { return fRemoteService; }
		}

		#endregion


		#region Private methods

		/// <summary>
		/// Returns the names of writable columns only, in column order, for use as the
		/// dynamic-select field list. For example, columns Id (read-only), Name and Price give
		/// ["Name", "Price"]. A null table gives null rather than an empty array.
		/// </summary>
		private static String[] GetTableFieldNames(DataTable table)
		{
			if (table == null)
			{
				return null;
			}

			var columnCount = table.Columns.Count;
			var fields = new List<string>(columnCount);
			for (var i = 0; i < columnCount; i++)
			{
				if (!table.Columns[i].ReadOnly)
				{
					fields.Add(table.Columns[i].ColumnName);
				}
			}
			return fields.ToArray();
		}

		/// <summary>
		/// Properties come first, then the request objects, which are constructed with this
		/// adapter, and then the command proxy, which stands alone.
		/// </summary>
		private void InitializeInstance()
		{
			this.InitializeProperties();
			this.InitializeServerRequests();
			this.InitializeRemoteCommand();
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

		/// <summary>
		/// Clears any predefined parameters and declares exactly four to match ExecuteCommandEx:
		/// the command name and input array go in, the affected-row count comes back as the result,
		/// and the output array is in-out. Each parameter's Name is stored so the command can find
		/// it later.
		/// </summary>
		private void InitializeRemoteCommand()
		{
			var remoteCommand = new RemoteCommand();

			remoteCommand.ExecuteCall.Parameters.Clear();
			remoteCommand.ExecuteCall.OutgoingCommandNameParameter = remoteCommand.ExecuteCall.Parameters.Add("aCommandName", "String", BranoMex.SDK.ParameterDirection.In).Name;
			remoteCommand.ExecuteCall.OutgoingParametersParameter = remoteCommand.ExecuteCall.Parameters.Add("aInputParameters", "DataParameterArray", BranoMex.SDK.ParameterDirection.In).Name;
			remoteCommand.ExecuteCall.IncomingAffectedRowsParameter = remoteCommand.ExecuteCall.Parameters.Add("Result", "Integer", BranoMex.SDK.ParameterDirection.Result).Name;
			remoteCommand.ExecuteCall.IncomingParametersParameter = remoteCommand.ExecuteCall.Parameters.Add("aOutputParameters", "DataParameterArray", BranoMex.SDK.ParameterDirection.InOut).Name;
			remoteCommand.ExecuteCall.MethodName = "ExecuteCommandEx";

			_remoteCommand = remoteCommand;
		}

		/// <summary>
		/// Stream elements are keyed as "t#" plus the table name, lowercased with the invariant
		/// culture, so "Orders" is looked up as "t#orders". A missing table throws before the
		/// BeforeFillDataTable event fires, so handlers only ever see tables that are actually
		/// present.
		/// </summary>
		private void ReadDataTable(String tableName, DataSet dataset, DataTable table, Boolean applySchema)
		{
			var streamElementKey = ("t#" + tableName).ToLower(System.Globalization.CultureInfo.InvariantCulture);
			if (!fDataStreamer.Elements.ContainsKey(streamElementKey))
			{
				throw new DAException("Table cannot be found in data packet: {0}", new string[] {
					tableName
				});
			}

			this.TriggerBeforeFillDataTable(new RemoteDataAdapterDataTableEventArgs(this, dataset, table));
			fDataStreamer.ReadDataTable(tableName, table, applySchema, true);
			this.TriggerAfterFillDataTable(new RemoteDataAdapterDataTableEventArgs(this, dataset, table));
		}

		/// <summary>
		/// Serializes the deltas in array order into a new Binary. DynamicSelect is passed as the
		/// reduced-delta flag for each one. FinalizeStreamer runs even when a write throws, so the
		/// streamer is never left open.
		/// </summary>
		private BranoMex.SDK.Types.Binary WriteDeltaArray(Delta[] deltas)
		{
			var dataStream = new BranoMex.SDK.Types.Binary();
			var _reducedDelta = DynamicSelect;
			fDataStreamer.InitializeStreamer(dataStream, StreamerInitialization.Write);

			try
			{
				for (var i = 0; i < deltas.Length; i++)
				{
					fDataStreamer.WriteDelta(deltas[i], _reducedDelta);
				}
			}
			finally
			{
				fDataStreamer.FinalizeStreamer();
			}
			return dataStream;
		}

		/// <summary>
		/// Reads the server's reply from the start of the stream back into the same Delta objects,
		/// one per delta in array order, so the array must match the one that was sent.
		/// </summary>
		private void UpdateDeltaArray(Delta[] deltas, System.IO.Stream dataStream)
		{
			fDataStreamer.InitializeStreamer(dataStream, StreamerInitialization.ReadFromBeginning);

			try
			{
				for (var i = 0; i < deltas.Length; i++)
				{
					fDataStreamer.ReadDelta(deltas[i]);
				}
			}
			finally
			{
				fDataStreamer.FinalizeStreamer();
			}
		}

		/// <summary>
		/// Wraps both values in double quotes and doubles any embedded quote; null counts as empty.
		/// For example, user bob with password a"b gives User="bob";Password="a""b".
		/// </summary>
		private static String GetLoginString(String username, String password)
		{
			return String.Format("User=\"{0}\";Password=\"{1}\"", (username ?? "").Replace(new string('"', 1), "\"\""), (password ?? "").Replace(new string('"', 1), "\"\""));
		}

		/// <summary>
		/// Login strings pass through two events. GeneratingLoginString starts from the LoginString
		/// property and may replace it; if the result is empty, the string is built from UserName
		/// and Password. GeneratedLoginString can then change the final value, and its output is
		/// what gets returned.
		/// </summary>
		private String GetLoginString()
		{
			var args = new LoginStringEventArgs(LoginString);
			TriggerGeneratingLoginString(args);

			var loginString = args.LoginString;
			if (String.IsNullOrEmpty(loginString))
			{
				// If event handler didn't set any loginstring, compose a default loginstring from UserName/Password
				loginString = GetLoginString(UserName, Password);
			}

			args = new LoginStringEventArgs(loginString);
			TriggerGeneratedLoginString(args);
			return args.LoginString;
		}

		/// <summary>
		/// Runs the general adapter checks first, so a default RemoteService may be created before
		/// the login service name is validated.
		/// </summary>
		private void CheckLoginServiceSettings()
		{
			CheckAdapterSettings();
			if (String.IsNullOrEmpty(fLoginServiceName))
			{
				throw new DACommunicationException("LoginServiceName is not set");
			}
		}

		#endregion


		#region Protected Property overrides

		/// <summary>
		/// True only when the schema call declares a result parameter whose type is Binary.
		/// </summary>
		protected override bool GetSchemaResultIsBinary
		{
			get { return SchemaCall.ResultParameter != null && SchemaCall.ResultParameter.DataType == typeof(BranoMex.SDK.Types.Binary); }
		}

		#endregion


		#region Triggers

		protected virtual void TriggerGeneratingLoginString(LoginStringEventArgs e)
		{
			if (GeneratingLoginString != null)
			{
				GeneratingLoginString(this, e);
			}
		}

		protected virtual void TriggerGeneratedLoginString(LoginStringEventArgs e)
		{
			if (GeneratedLoginString != null)
			{
				GeneratedLoginString(this, e);
			}
		}

		#endregion


		#region Protected method overrides

		protected override void CheckAdapterSettings()
		{
			// Throws only when there is neither a service nor a URL. Assigning through the
			// property also rewires the request objects and nulls TargetUrl.
			if (RemoteService == null)
			{
				if (String.IsNullOrEmpty(TargetUrl))
				{
					throw new DACommunicationException("RemoteService is not set. Cannot instaniate default RemoteService instance because TargetUri is not set as well");
				}
				else
				{
					RemoteService = new RemoteService(TargetUrl, true, fDataServiceName);
				}
			}

			if (fDataStreamer == null)
			{
				// The default streamer sends reduced deltas. A streamer assigned through the
				// DataStreamer property is kept unchanged.
				var streamer = new Bin2DataStreamer();
				streamer.SendReducedDelta = true;
				fDataStreamer = streamer;
			}
		}

		protected override BranoMex.SDK.Types.Binary ReadStreamerSchema()
		{
			CheckAdapterSettings();

			SchemaCall.MakeRequest();
			var schemaValue = SchemaCall.ParameterByName(SchemaCall.IncomingSchemaParameter);
			// The direct cast means a non-Binary schema value throws InvalidCastException rather
			// than returning null.
			var schemaStream = (BranoMex.SDK.Types.Binary)schemaValue.Value;

			// cleanup (possibly large) temporarily schema stream
			schemaValue.Value = null;

			return schemaStream;
		}

		/// <summary>
		/// Reads table data from a schema stream. When tableNames is null, it reads every element
		/// in the stream, using each element's Name. The streamer is finalized in the outer finally
		/// block whatever happens inside.
		/// </summary>
		protected override void InternalFillSchema(DataSet dataset, Binary schemaStream, string[] tableNames)
		{
			fDataStreamer.InitializeStreamer(schemaStream, StreamerInitialization.ReadFromBeginning);

			try
			{
				if (tableNames == null)
				{
					// The array is sized to the element count before the loop, so every slot is
					// filled when the collection is non-null.
					tableNames = new string[fDataStreamer.Elements.Count];
					Dictionary<string, StreamElementInfo>.ValueCollection elements = fDataStreamer.Elements.Values;
					if (elements != null)
					{
						var i = 0;
						foreach (var streamElementInfo in elements)
						{
							tableNames[i] = streamElementInfo.Name;
							++i;
						}
					}
				}

				// create output tables first
				var tables = new DataTable[tableNames.Length];
				// Every target table is found or created and put into load mode before any
				// reading, so a failure on a later table still leaves earlier ones to be closed by
				// the EndLoadData loop.
				for (var i = 0; i < tableNames.Length; i++)
				{
					String tableName = tableNames[i];
					var table = dataset.Tables[tableName];
					if (table == null)
					{
						table = new DataTable(tableName);
						dataset.Tables.Add(table);
					}
					table.BeginLoadData();
					tables[i] = table;
				}

				try
				{
					for (var i = 0; i < tables.Length; i++)
					{
						var tableKey = "t#" + tableNames[i];
						if (!fDataStreamer.Elements.ContainsKey(tableKey.ToLower(System.Globalization.CultureInfo.InvariantCulture)))
						{
							throw new DAException("Table cannot be found in data packet: {0}", new string[] {
								tableNames[i]
							});
						}

						fDataStreamer.ReadDataTable(tableNames[i], tables[i], true, false);
					}
				}
				finally
				{
					for (var i = 0; i < tables.Length; i++)
					{
						tables[i].EndLoadData();
					}
				}
			}
			finally
			{
				fDataStreamer.FinalizeStreamer();
			}
		}

		/// <summary>
		/// Holds the Updating critical section for the whole round trip: serialize, send, then
		/// merge the server's reply into the deltas. A null reply leaves the deltas untouched, and
		/// the finally block still exits the section.
		/// </summary>
		protected override void InternalUpdate(Delta[] deltas)
		{
			this.EnterCriticalSection(DataAdapterStatus.Updating);

			try
			{
				var deltaArray = this.WriteDeltaArray(deltas);
				this.DataUpdateCall.ParameterByName(this.DataUpdateCall.OutgoingDeltaParameter).Value = deltaArray;

				this.DataUpdateCall.MakeRequest();

				var _deltaResult = this.DataUpdateCall.ParameterByName(this.DataUpdateCall.IncomingDeltaParameter).Value as BranoMex.SDK.Types.Binary;
				if (_deltaResult == null)
				{
					return;
				}
				this.UpdateDeltaArray(deltas, _deltaResult);
			}
			finally
			{
				this.ExitCriticalSection();
			}
		}

		/// <summary>
		/// On success the critical section stays entered; EndInternalUpdate exits it. It is exited
		/// here only if setup or sending throws. The async result carries the deltas so the end
		/// call can merge the reply into them.
		/// </summary>
		protected override IAsyncResult BeginInternalUpdate(Delta[] deltas, AsyncCallback callback, Object state)
		{
			this.EnterCriticalSection(DataAdapterStatus.Updating);

			try
			{
				var deltaArray = WriteDeltaArray(deltas);
				this.DataUpdateCall.ParameterByName(this.DataUpdateCall.OutgoingDeltaParameter).Value = deltaArray;

				var asyncResult = new RemoteDataAdapter.DataUpdateAsyncResult(callback, deltas);
				asyncResult.AsyncResult = this.DataUpdateCall.BeginMakeRequest(new AsyncCallback(asyncResult.Callback), state);

				return asyncResult;
			}
			catch (System.Exception)
			{
				this.ExitCriticalSection();
				throw;
			}
		}

		/// <summary>
		/// Expects the DataUpdateAsyncResult returned by BeginInternalUpdate. The wrapped request
		/// result completes the call, and its Deltas receive the reply.
		/// </summary>
		protected override void EndInternalUpdate(IAsyncResult ar)
		{
			try
			{
				this.DataUpdateCall.EndMakeRequest((ar as RemoteDataAdapter.DataUpdateAsyncResult).AsyncResult);

				var _deltaResult = this.DataUpdateCall.ParameterByName(this.DataUpdateCall.IncomingDeltaParameter).Value as BranoMex.SDK.Types.Binary;
				if (_deltaResult == null)
				{
					return;
				}

				this.UpdateDeltaArray((ar as RemoteDataAdapter.DataUpdateAsyncResult).Deltas, _deltaResult);
			}
			finally
			{
				this.ExitCriticalSection();
			}
		}

		/// <summary>
		/// Fills several tables from one request. It builds or completes the per-table request
		/// infos, sends the call, then loads each table in the order of tableNames with constraints
		/// suspended.
		/// </summary>
		protected override void SendFillRequest(DataSet dataset, string[] tableNames, TableRequestInfo[] tableRequests,
			WhereExpression[] whereClauses, bool applySchema, IList<string> tablesThatNeedSchema)
		{

			if (this.DataRequestCall == null)
			{
				throw new DACommunicationException("DataRequestCall is unassigned");
			}

			var enforceConstraints = dataset.EnforceConstraints;
			var tableCount = tableNames != null ? tableNames.Length : 0;

			if (!String.IsNullOrEmpty(this.DataRequestCall.OutgoingTableNamesParameter))
			{
				// A table needs schema when applySchema is set or any table is listed in
				// tablesThatNeedSchema. Where-clause handling is needed when DynamicSelect is on
				// or clauses were given.
				var hasSchemaTables = !applySchema ? (tablesThatNeedSchema.Count > 0) : true;
				var hasWhereClauses = !this.DynamicSelect ? (whereClauses != null) : true;
				// Request infos are created only when the caller gave none and at least one of
				// those needs holds. The V5 type is used whenever where-clause handling is needed,
				// because only it carries WhereClause and DynamicSelectFieldNames.
				if (!(tableRequests != null) && !(!hasWhereClauses && !hasSchemaTables))
				{
					if (hasWhereClauses)
					{
						tableRequests = new TableRequestInfoV5[tableNames != null ? tableNames.Length : 0];
					}
					else
					{
						tableRequests = new TableRequestInfo[tableNames != null ? tableNames.Length : 0];
					}
					for (var i = 0; i < tableCount; i++)
					{
						tableRequests[i] = (hasWhereClauses ? new TableRequestInfoV5() : new TableRequestInfo());
						// -1 is assigned as the record limit for every generated request.
						tableRequests[i].MaxRecords = -1;
						if (this.DynamicSelect)
						{
							((TableRequestInfoV5)tableRequests[i]).DynamicSelectFieldNames = RemoteDataAdapter.GetTableFieldNames(dataset.Tables[tableNames[i]]);
						}
					}
				}
				if (tableRequests != null)
				{
					for (var i = 0; i < tableCount; i++)
					{
						// With applySchema each table asks for schema; otherwise only the tables
						// named in tablesThatNeedSchema do, for example ["Orders"] out of Orders
						// and Customers.
						tableRequests[i].IncludeSchema = !applySchema ? tablesThatNeedSchema.Contains(tableNames[i]) : true;
						if (whereClauses != null)
						{
							// V7 requests carry the where clause as an XML string, while other
							// requests are cast to V5 and take an XML node. whereClauses must line
							// up index by index with tableNames.
							if (tableRequests[i] is TableRequestInfoV7)
							{
								((TableRequestInfoV7)tableRequests[i]).WhereClause = (whereClauses[i] != null ? whereClauses[i].ToXmlString() : null);
							}
							else
							{
								((TableRequestInfoV5)tableRequests[i]).WhereClause = (whereClauses[i] != null ? whereClauses[i].ToXmlNode() : null);
							}
						}
					}
				}

				this.DataRequestCall.ParameterByName(this.DataRequestCall.OutgoingTableNamesParameter).Value = tableNames;
				// With at least one table, the same request array goes to every parameter typed
				// TableRequestInfo[].
				if (tableCount > 0)
				{
					if (this.DataRequestCall.Parameters != null)
					{
						foreach (var tableRequestInfoParameter in this.DataRequestCall.Parameters)
						{
							if (tableRequestInfoParameter.DataType == typeof(TableRequestInfo[]))
							{
								tableRequestInfoParameter.Value = tableRequests;
							}
						}
					}
				}
			}

			TriggerBeforeFillDataSet(new RemoteDataAdapterFillDataSetEventArgs(this, dataset, tableNames, tableRequests));

			this.DataRequestCall.MakeRequest();

			var _dataResult = this.DataRequestCall.ParameterByName(this.DataRequestCall.IncomingDataParameter).Value as BranoMex.SDK.Types.Binary;

			var tables = new DataTable[tableCount];
			for (var i = 0; i < tableCount; i++)
			{
				String tableName = tableNames[i];
				var table = dataset.Tables[tableName];
				if (table == null)
				{
					table = new DataTable(tableName);
					dataset.Tables.Add(table);
				}
				table.BeginLoadData();
				tables[i] = table;
			}

			// Constraints are off while rows load, so related tables can arrive in any order. The
			// finally block restores the caller's setting even if reading fails.
			dataset.EnforceConstraints = false;
			this.fDataStreamer.InitializeStreamer(_dataResult, StreamerInitialization.ReadFromBeginning);
			try
			{
				for (var i = 0; i < tables.Length; i++)
				{
					// A table's schema flag comes from its request info when one exists, otherwise
					// from applySchema.
					this.ReadDataTable(tableNames[i], dataset, tables[i], (tableRequests != null && tableRequests[i] != null) ? tableRequests[i].IncludeSchema : applySchema);
				}
			}
			finally
			{
				this.fDataStreamer.FinalizeStreamer();
				for (var i = 0; i < tables.Length; i++)
				{
					tables[i].EndLoadData();
				}

				// Accepting changes marks the freshly loaded rows Unchanged, so a later update
				// does not send them back as inserts.
				if (this.AcceptChangesDuringFill)
				{
					for (var i = 0; i < tables.Length; i++)
					{
						tables[i].AcceptChanges();
					}
				}

				dataset.EnforceConstraints = enforceConstraints;
			}

			TriggerAfterFillDataSet(new RemoteDataAdapterFillDataSetEventArgs(this, dataset, tableNames, tableRequests));
		}

		/// <summary>
		/// Fills one table. A V5 request is built only when DynamicSelect or a where clause calls
		/// for one and the caller gave none; its schema flag comes from applySchema.
		/// </summary>
		protected override void SendFillRequest(DataTable table, TableRequestInfo tableRequest, WhereExpression whereClause, bool applySchema)
		{
			if (this.DataRequestCall == null)
			{
				throw new DACommunicationException("DataRequestCall is not assigned");
			}

			if (!string.IsNullOrEmpty(this.DataRequestCall.OutgoingTableNamesParameter))
			{
				var tableNames = new string[] { table.TableName };
				this.DataRequestCall.ParameterByName(this.DataRequestCall.OutgoingTableNamesParameter).Value = tableNames;
			}

			if ((this.DynamicSelect || (whereClause != null)) && (tableRequest == null))
			{
				var requestInfo = new TableRequestInfoV5();
				requestInfo.IncludeSchema = applySchema;

				if (this.DynamicSelect)
				{
					requestInfo.DynamicSelectFieldNames = GetTableFieldNames(table);
				}

				requestInfo.WhereClause = whereClause != null ? whereClause.ToXmlNode() : null;
				tableRequest = requestInfo;
			}

			if (this.DataRequestCall.Parameters != null)
			{
				// Unlike the DataSet overload, only the first TableRequestInfo[] parameter
				// receives the single-element array, and it is assigned even when tableRequest is
				// null.
				foreach(DynamicRequestParameter currentDynamicRequestParameter in this.DataRequestCall.Parameters)
				{
					if (currentDynamicRequestParameter.DataType == typeof(TableRequestInfo[]))
					{
						currentDynamicRequestParameter.Value = new[] { tableRequest };

						break;
					}
				}
			}

			this.DataRequestCall.MakeRequest();

			var _dataResult = this.DataRequestCall.ParameterByName(this.DataRequestCall.IncomingDataParameter).Value as BranoMex.SDK.Types.Binary;

			table.BeginLoadData();

			this.fDataStreamer.InitializeStreamer(_dataResult, StreamerInitialization.ReadFromBeginning);

			try
			{
				// A table with no columns always reads schema, since rows could not be loaded
				// without it. Otherwise the request's flag is used, or applySchema when there is
				// no request. No DataSet is passed, so the fill events receive null for it.
				if (table.Columns.Count == 0)
				{
					this.ReadDataTable(table.TableName, null, table, true);
				}
				else
				{
					this.ReadDataTable(table.TableName, null, table, tableRequest != null ? tableRequest.IncludeSchema : applySchema);
				}
			}
			finally
			{
				this.fDataStreamer.FinalizeStreamer();
				table.EndLoadData();

				if (this.AcceptChangesDuringFill)
				{
					table.AcceptChanges();
				}
			}
		}

		protected override int InternalExecuteCommand(string commandName, DataParameter[] inputParameters, out DataParameter[] outputParameterts)
		{
			// Rebinding on every call keeps commands on the current service, even after
			// RemoteService has been replaced.
			this._remoteCommand.RemoteService = this.RemoteService;
			return this._remoteCommand.Execute(commandName, inputParameters, out outputParameterts);
		}

		#endregion


		#region Constructors

		public RemoteDataAdapter()
			: base()
		{
			this.InitializeInstance();
		}

		public RemoteDataAdapter(String targetUrl)
			: this()
		{
			// Only the URL is stored here; the RemoteService is created from it the first time
			// CheckAdapterSettings runs.
			TargetUrl = targetUrl;
		}

		public RemoteDataAdapter(System.ComponentModel.IContainer container)
			: base(container)
		{
			this.InitializeInstance();
		}

		#endregion


		#region Public properties

		[Category("Dynamic Method Binding")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[System.ComponentModel.TypeConverter("BranoMex.SDK.Designtime.DynamicRequestInlineTypeConverter, BranoMex.DataAbstract.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
		public DataRequestRequest DataRequestCall
		{
			get { return fDataRequestCall; }
		}

		[Category("Dynamic Method Binding")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[System.ComponentModel.TypeConverter("BranoMex.SDK.Designtime.DynamicRequestInlineTypeConverter, BranoMex.DataAbstract.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
		public DataUpdateRequest DataUpdateCall
		{
			get { return fDataUpdateCall; }
		}

		[Category("Dynamic Method Binding")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[System.ComponentModel.TypeConverter("BranoMex.SDK.Designtime.DynamicRequestInlineTypeConverter, BranoMex.DataAbstract.DesignTime, Version=10.0.0.1623, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
		public SchemaRequest SchemaCall
		{
			get { return fSchemaCall; }
		}

		[Category("Streaming")]
		public DataStreamer DataStreamer
		{
			get { return fDataStreamer; }
			set { fDataStreamer = value; }
		}

		[Category("Communication")]
		public String TargetUrl
		{
			set
			{
				// Assigning the same URL again is a no-op, so an existing RemoteService survives.
				if (fTargetUrl == value)
				{
					return;
				}

				// remove remote service on target url assignment
				fRemoteService = null;

				fTargetUrl = value;
			}

			get { return fTargetUrl; }
		}

		[Category("Communication")]
		[System.ComponentModel.DefaultValue("LoginService")]
		public String LoginServiceName
		{
			set { fLoginServiceName = value; }
			get { return fLoginServiceName; }
		}

		[Category("Communication")]
		[System.ComponentModel.DefaultValue("DataService")]
		public String DataServiceName
		{
			set { fDataServiceName = value; }
			get { return fDataServiceName; }
		}

		[Category("Login")]
		public String LoginString
		{
			set
			{
				// A new login string clears both UserName and Password, so GetLoginString will not
				// rebuild credentials from stale values.
				if (fLoginString == value) { return; }
				fLoginString = value;

				// reset other login properties
				fUserName = null;
				fPassword = null;
			}
			get { return fLoginString; }
		}

		[Category("Login")]
		public String UserName
		{
			set
			{
				// A new user name clears LoginString but keeps Password; the Password setter
				// behaves the same way.
				if (fUserName == value) { return; }
				fUserName = value;

				// reset other login properties
				fLoginString = null;
			}
			get { return fUserName; }
		}

		[Category("Login")]
		public String Password
		{
			set
			{
				if (fPassword == value) { return; }
				fPassword = value;

				// reset other login properties
				fLoginString = null;
			}
			get { return fPassword; }
		}

		[Browsable(false)]
		public bool IsLoggedIn
		{
			private set { fIsLoggedIn = value; }
			get { return fIsLoggedIn; }
		}

		#endregion


		#region Public methods

		/// <summary>
		/// Restores the default request definitions on all three calls, in schema, data request,
		/// update order.
		/// </summary>
		public void SetupDefaultRequests()
		{
			this.SchemaCall.SetupDefaultRequest();
			this.DataRequestCall.SetupDefaultRequest();
			this.DataUpdateCall.SetupDefaultRequest();
		}

		/// <summary>
		/// Adapter settings are checked even when a cached schema is returned. A cached schema is
		/// reused unless forceRefresh is set. A result that is not a string gives an empty Schema,
		/// and the new schema is stored only when CacheSchema is on.
		/// </summary>
		public override Schema.Schema ReadSchema(bool forceRefresh)
		{
			CheckAdapterSettings();

			// check cache
			if (this.fSchema != null && !forceRefresh)
			{
				return this.fSchema;
			}

			this.SchemaCall.MakeRequest();
			var schemaValue = this.SchemaCall.ParameterByName(this.SchemaCall.IncomingSchemaParameter).Value;

			var schema = new Schema.Schema();
			var schemaString = schemaValue as String;
			if (schemaString != null)
			{
				schema.LoadFromString(schemaString);
			}

			if (this.CacheSchema)
			{
				this.fSchema = schema;
			}

			return schema;
		}

		/// <summary>
		/// Uses the event-driven login string from GetLoginString, falling back to UserName and
		/// Password.
		/// </summary>
		public Boolean Login()
		{
			var loginString = GetLoginString();
			return Login(loginString);
		}

		/// <summary>
		/// A new login-service proxy is created on each call, over the same RemoteService and the
		/// configured login service name. IsLoggedIn takes the boolean returned by LoginEx.
		/// </summary>
		public Boolean Login(String loginString)
		{
			CheckLoginServiceSettings();

			var loginService = new BaseLoginService_Proxy(RemoteService, fLoginServiceName) as IBaseLoginService;
			fIsLoggedIn = loginService.LoginEx(loginString);

			return fIsLoggedIn;
		}

		/// <summary>
		/// Builds the quoted login string directly from the arguments; no login-string events are
		/// raised.
		/// </summary>
		public Boolean Login(String username, String password)
		{
			var loginString = GetLoginString(username, password);
			return Login(loginString);
		}

		/// <summary>
		/// IsLoggedIn is cleared only after the remote Logout returns, so it stays set if that call
		/// throws.
		/// </summary>
		public void Logout()
		{
			CheckLoginServiceSettings();

			var loginService = new BaseLoginService_Proxy(RemoteService, fLoginServiceName) as IBaseLoginService;
			loginService.Logout();

			fIsLoggedIn = false;
		}

		#endregion

		#region Events
		/// <summary>
		/// Raised with the LoginString property as the starting value; a handler can replace it,
		/// and an empty result falls back to UserName and Password.
		/// </summary>
		[Category("Login")]
		public event LoginStringEventHandler GeneratingLoginString;

		/// <summary>
		/// Raised with the final login string just before it is used; whatever the handler leaves
		/// in the args is what gets sent.
		/// </summary>
		[Category("Login")]
		public event LoginStringEventHandler GeneratedLoginString;
		#endregion
	}
}
