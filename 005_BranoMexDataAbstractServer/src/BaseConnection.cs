/*
 * Wraps an ADO.NET connection whose driver, provider parameters and database profile come from a
 * parsed connection string, and builds commands, transactions and schema listings on top of it.
 * Setting ConnectionString parses it, and Open obtains a provider factory, rebuilds the provider
 * connection string from the parsed parameters plus UserID and Password, and opens the connection,
 * so credentials and the connection string have to be set while closed. Every command is built by
 * NewCommand, which expands the profile's macros, including a where variable, translates parameter
 * markers for the provider and attaches the innermost transaction from a stack kept by
 * BeginTransaction, CommitTransaction and RollbackTransaction. The metadata methods prefer SQL
 * text from the DatabaseProfile, formatted with the database name, and otherwise read the
 * provider's GetSchema collections through reflection.
 */
namespace BranoMex.DataAbstract.Server
{

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Reflection;
    using System.Xml;
    using BranoMex.DataAbstract;
    using BranoMex.DataAbstract.Schema;

    using Helpers = BranoMex.SDK.Helpers;

    public class BaseConnection : IAbstractConnection, IDatabaseObjectFactory, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Default timeout in seconds for every command; the constructor sets it, and
        /// ParseConnectionString starts from the current value, which the parser may replace.
        /// </summary>
        private const int DEFAULT_COMMAND_TIMEOUT = 30;

        /// <summary>
        /// Parses parameter names and markers in SQL text; one instance per connection, created in
        /// the constructor and reused by the parameter helpers and GetTableFields.
        /// </summary>
        private readonly SqlParametersParser fParametersParser;

        /// <summary>
        /// Provider factory, assigned only in Open, so CreateConnection and CreateCommandBuilder
        /// rely on Open having run first.
        /// </summary>
        private DbProviderFactory fFactory;
        /// <summary>
        /// Open transactions with the innermost on top: BeginTransaction pushes, CommitTransaction
        /// and RollbackTransaction pop, and NewCommand attaches the top one to each new command.
        /// </summary>
        private readonly Stack<IDbTransaction> fTransactions;

        #endregion

        #region Private Properties

        #endregion

        #region Private Methods

        /// <summary>
        /// Calls GetSchema(string) by reflection so any connection type exposing that overload
        /// works; returns null when the method is absent or the result is not a DataTable, while
        /// exceptions thrown inside GetSchema surface wrapped in TargetInvocationException.
        /// </summary>
        private static DataTable CallGetSchema(object o, string CollectionName)
        {
            MethodInfo methodInfoGetSchema = o.GetType().GetMethod("GetSchema", new[] { typeof(string) });
            if (methodInfoGetSchema != null)
                return methodInfoGetSchema.Invoke(o, new object[] { CollectionName }) as DataTable;
            return null;
        }

        /// <summary>
        /// A schema row passes when the type column is absent, so providers without table_type keep
        /// every row; otherwise the comparison ignores case, e.g. "view" matches "VIEW".
        /// </summary>
        private static bool CheckDatabaseObjectType(DataRow schemaData, string typeField, string expectedType)
        {
            if (!schemaData.Table.Columns.Contains(typeField))
                return true;

            return String.Equals(schemaData[typeField].ToString(), expectedType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Passes when the catalog column is missing or empty, so only rows naming a different
        /// catalog are dropped; e.g. catalog "Sales" against expected "sales" passes.
        /// </summary>
        private static bool CheckDatabaseObjectCatalog(DataRow schemaData, string catalogField, string expectedCatalog)
        {
            if (!schemaData.Table.Columns.Contains(catalogField))
                return true;

            var catalog = schemaData[catalogField].ToString();
            if (String.IsNullOrEmpty(catalog))
                return true;

            return String.Equals(catalog, expectedCatalog, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds "schema.name" unless the schema is empty or "dbo"; e.g. schema "hr" with name "
        /// Staff " gives "hr.Staff", while schema "dbo" gives just "Staff". The name is trimmed in
        /// every case.
        /// </summary>
        private static string GetDatabaseObjectName(DataRow schemaData, string schemaField, string nameField)
        {
            string result = schemaData[nameField].ToString().Trim();
            if (!schemaData.Table.Columns.Contains(schemaField))
                return result;

            string schemaName = schemaData[schemaField].ToString();
            if (schemaName?.Length > 0 && schemaName != "dbo")
                return String.Format("{0}.{1}", schemaName.Trim(), result);

            return result;
        }

        #endregion

        #region Events

        #endregion

        #region Public IAbstractConnection Members

        #region Members


        /// <summary>
        /// Reads true only when a connection object exists and reports Open; setting true calls
        /// Open (a no-op when already open) and false calls Close.
        /// </summary>
        public virtual bool Connected
        {
            get { return fActualConnection != null && fActualConnection.State == ConnectionState.Open; }
            set
            {
                if (value)
                    Open();
                else
                    Close();
            }
        }

        public virtual bool InTransaction => TransactionCount > 0;

        /// <summary>
        /// Stack.Peek throws InvalidOperationException when no transaction is open, so callers
        /// check InTransaction first, as NewCommand does.
        /// </summary>
        public IDbTransaction CurrentTransaction => fTransactions.Peek();

        public int TransactionCount => fTransactions.Count;

        #endregion

        #endregion

        #region Private

        #region Methods

        /// <summary>
        /// Fallback macro handler used when CustomMacroHandler is null: it replaces the value with
        /// the upper-cased original name, e.g. "now" becomes "NOW", and always reports the macro as
        /// handled.
        /// </summary>
        private bool DefaultCustomMacroHandler(string name, string originalName, ref string value)
        {
            value = originalName?.ToUpperInvariant();
            return true;
        }

        #endregion

        #endregion

        #region Protected

        #region Methods

        /// <summary>
        /// Returns an unopened connection from the factory; Open sets its connection string and
        /// opens it.
        /// </summary>
        protected IDbConnection CreateConnection()
        {
            return fFactory.CreateConnection();
        }

        protected IDbCommand CreateCommand()
        {
            // Uses ActualConnection, so it needs Open to have created the connection.
            return ActualConnection.CreateCommand();
        }

        /// <summary>
        /// The explicit IDatabaseObjectFactory members forward to the protected versions so the
        /// factory interface and subclasses share one implementation.
        /// </summary>
        IDbCommand IDatabaseObjectFactory.CreateCommand()
        {
            return CreateCommand();
        }

        protected object CreateCommandBuilder()
        {
            // The builder is returned as object and used through reflection, as in
            // GetStoredProcedureParams.
            return fFactory.CreateCommandBuilder();
        }

        object IDatabaseObjectFactory.CreateCommandBuilder()
        {
            return CreateCommandBuilder();
        }

        /// <summary>
        /// Enforces state in both directions: true demands an open connection (metadata, commands),
        /// false demands a closed one (ConnectionString, UserID, Password setters); the wrong state
        /// raises DAException.
        /// </summary>
        protected void CheckConnected(bool requireConnection)
        {
            if (requireConnection && !Connected)
                throw new DAException("Cannot perform this operation when not connected");
            if (!requireConnection && Connected)
                throw new DAException("Cannot perform this operation when connected");
        }

        /// <summary>
        /// Runs a text query and collects the first column of every row as a string; an empty or
        /// null query returns an empty list without touching the database.
        /// </summary>
        protected List<string> FetchObjectNames(string sql)
        {
            var result = new List<string>();

            if (String.IsNullOrEmpty(sql))
                return result;

            using (var command = NewCommand(sql, CommandType.Text))
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        result.Add(reader.GetString(0));
                }
            }

            return result;
        }

        /// <summary>
        /// Asks the provider's command builder to derive the procedure's parameters, then strips
        /// the provider's name prefix from each before storing it.
        /// </summary>
        protected virtual SchemaParameterCollection GetStoredProcedureParams(string procedureName)
        {
            var result = new SchemaParameterCollection();
            var command = NewCommand(procedureName, CommandType.StoredProcedure);
            var cmdBuilder = CreateCommandBuilder();

            try
            {
                // DeriveParameters is found and invoked by reflection; if the builder lacks it
                // nothing happens, and any exception makes the method return the empty collection.
                cmdBuilder.GetType().GetMethod("DeriveParameters")?.Invoke(cmdBuilder, BindingFlags.InvokeMethod, null, new object[] { command }, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return result;
            }

            // Length of the provider's name prefix, or 0 when none; e.g. with a one-character
            // symbol, "@Id" is cut to "Id" before ClearIdentifier. Every name is cut by this
            // length, prefixed or not.
            int nLen = DataProviderInfo.ParameterNameSymbol?.Length ?? 0;
            foreach (IDataParameter parameter in command.Parameters)
            {
                string tmpName = parameter.ParameterName;
                tmpName = tmpName.Substring(nLen);
                parameter.ParameterName = Helpers.StringHelpers.ClearIdentifier(tmpName, false);

                result.AddFromParameter(parameter);
            }

            return result;
        }

        /// <summary>
        /// Finds ':'-prefixed parameter names in plain SQL, e.g. "select * from t where id = :id"
        /// yields "id"; a null result from the parser leaves the collection empty.
        /// </summary>
        protected virtual SchemaParameterCollection GetSQLCommandParams(string sql)
        {
            IEnumerable<string> tmpResult = fParametersParser.GetParameterNames(sql, ':', new char[] { }, '\'', true, true);

            var result = new SchemaParameterCollection();

            if (tmpResult != null)
            {
                foreach (var parameter in tmpResult)
                    result.Add(Helpers.StringHelpers.ClearIdentifier(parameter, false));
            }

            return result;
        }

        /// <summary>
        /// Prefers a "Database" provider parameter; otherwise uses the key named by the profile's
        /// MapDatabase mapping, and returns null when neither yields a value. The profile SQL
        /// templates receive this as {0}.
        /// </summary>
        protected string GetDatabaseName()
        {
            if (DataProviderParams.TryGetValue("Database", out string result))
                return result;
            else
            {
                string databasePropertyName = DataProviderInfo.DefaultProfileMapping?.MapDatabase;
                if (string.IsNullOrEmpty(databasePropertyName))
                    return null;
                else
                {
                    DataProviderParams.TryGetValue(databasePropertyName, out result);
                    return result;
                }
            }
        }

        #endregion

        #endregion

        #region Public

        #region Constructors / Destructor

        /// <summary>
        /// Sets defaults only; the provider, profile and parameters stay unset until a connection
        /// string is assigned.
        /// </summary>
        public BaseConnection(string name)
            : base()
        {
            Name = name;
            CommandTimeout = DEFAULT_COMMAND_TIMEOUT;
            fParametersParser = new SqlParametersParser();
            fTransactions = new Stack<IDbTransaction>();
        }

        public BaseConnection(string name, string connectionString)
            : this(name)
        {
            // A null or empty string is skipped, so ConnectionString stays null and Open later
            // throws "A connection string must be specified".
            if (!string.IsNullOrEmpty(connectionString))
                ConnectionString = connectionString;
        }

        public BaseConnection(string name, string connectionString, bool connect)
            : this(name, connectionString)
        {
            // Goes through the Connected setter, so true opens immediately and false calls Close,
            // which does nothing here.
            Connected = connect;
        }

        #endregion

        #region Properties

        private string _connectionString;
        public string Name { get; }

        /// <summary>
        /// Setting requires a closed connection and parses before storing, so a value the parser
        /// rejects leaves the previous string in place.
        /// </summary>
        public virtual string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                CheckConnected(false);
                ParseConnectionString(value);
                _connectionString = value;
            }
        }

        public int CommandTimeout { get; set; }

        public string ConnectionType { get; set; }


        private string fUserID;
        /// <summary>
        /// Only settable while closed; Open copies a non-empty value into DataProviderParams under
        /// "User ID", overriding the connection string's value.
        /// </summary>
        public virtual string UserID
        {
            get { return fUserID; }
            set
            {
                CheckConnected(false);
                fUserID = value;
            }
        }


        private string fPassword;
        /// <summary>
        /// Only settable while closed; Open copies a non-empty value into DataProviderParams under
        /// "Password", overriding the connection string's value.
        /// </summary>
        public virtual string Password
        {
            get { return fPassword; }
            set
            {
                CheckConnected(false);
                fPassword = value;
            }
        }

        public string DriverName { get; private set; }

        public DatabaseProfile DatabaseProfile { get; private set; }

        public IDictionary<string, string> DataProviderParams { get; private set; }

        public DataProviderInfo DataProviderInfo { get; private set; }

        private IDbConnection fActualConnection;

        public IDbConnection ActualConnection => fActualConnection;

        public DateTime LastUsed { get; set; }

        public CustomMacroCallback CustomMacroHandler { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Splits the connection string into driver name, provider info, database profile and
        /// provider parameters, replacing all four properties together.
        /// </summary>
        public void ParseConnectionString(string connectionString)
        {
            string result;
            DataProviderInfo dp;
            DatabaseProfile profile;
            IDictionary<string, string> dpParams;
            // The current timeout is passed by ref so the parser can keep it or replace it with a
            // value from the string.
            int cmdOut = CommandTimeout;
            ConnectionStringParser.Parse(connectionString, out result, out dp, out profile, out dpParams, ref cmdOut);

            DriverName = result;
            DataProviderInfo = dp;
            DatabaseProfile = profile;
            DataProviderParams = dpParams;
            CommandTimeout = cmdOut;
        }

        /// <summary>
        /// Closes an open connection before disposing it; when Open never ran there is no
        /// connection and nothing is disposed.
        /// </summary>
        public virtual void Dispose()
        {
            if (Connected)
                Close();
            if (fActualConnection != null)
                fActualConnection.Dispose();
        }

        #region IAbstractConnection Members

        /// <summary>
        /// Unspecified uses the provider's default isolation level; the new transaction becomes the
        /// innermost and the method returns the new depth, e.g. 1 for the first call and 2 for a
        /// nested one.
        /// </summary>
        public int BeginTransaction(IsolationLevel isolationLevel)
        {
            var transaction = isolationLevel == IsolationLevel.Unspecified ? ActualConnection.BeginTransaction() : ActualConnection.BeginTransaction(isolationLevel);
            fTransactions.Push(transaction);
            return fTransactions.Count;
        }

        public int BeginTransaction() => BeginTransaction(IsolationLevel.Unspecified);


        public void CommitTransaction()
        {
            // Pops before committing, so the transaction leaves the stack even when Commit throws;
            // the failure is rethrown as DAException with the server message.
            var transaction = fTransactions.Pop();
            try
            {
                transaction.Commit();
            }
            catch (Exception ex)
            {
                throw new DAException("Transaction aborted. Internal DB server error: " + ex.Message, ex);
            }
        }


        /// <summary>
        /// Rolls back the innermost transaction and ignores any error the rollback raises; calling
        /// it with an empty stack still throws from Pop.
        /// </summary>
        public void RollbackTransaction()
        {
            var transaction = fTransactions.Pop();
            try
            {
                transaction.Rollback();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Returns at once when already open. Credentials are merged into DataProviderParams first
        /// because the provider string is rebuilt from that dictionary, not from ConnectionString.
        /// </summary>
        public void Open()
        {
            if (Connected)
                return;

            if (String.IsNullOrEmpty(ConnectionString))
                throw new DAException("A connection string must be specified");

            if (!String.IsNullOrEmpty(UserID))
                DataProviderParams["User ID"] = UserID;

            if (!String.IsNullOrEmpty(Password))
                DataProviderParams["Password"] = Password;

            // The factory comes from the parsed provider info each time Open runs, so a new
            // connection string can switch providers between sessions.
            this.fFactory = DataProviderInfo.GetFactory();

            this.fActualConnection = CreateConnection();
            // The provider receives a string rebuilt from the parsed parameters, so keys added
            // above, such as "User ID", reach the provider.
            this.fActualConnection.ConnectionString = ConnectionStringParser.BuildProviderConnectionString(DataProviderInfo, DataProviderParams);
            this.fActualConnection.Open();

        }


        /// <summary>
        /// The setters demand a closed connection, so calling this while open raises DAException
        /// before Open's own early return.
        /// </summary>
        public void Open(string userId, string password)
        {
            UserID = userId;
            Password = password;
            Open();
        }

        public void Close()
        {
            if (Connected)
                fActualConnection.Close();
        }

        #endregion

        #region Meta Data

        /// <summary>
        /// Uses the profile's SQL when present; otherwise reads the "Databases" schema collection
        /// and takes its database_name column, returning an empty list when the provider has no
        /// GetSchema.
        /// </summary>
        public List<string> GetDatabaseNames()
        {
            CheckConnected(true);

            if (!string.IsNullOrEmpty(DatabaseProfile.GetDatabaseNamesSQL))
                return FetchObjectNames(DatabaseProfile.GetDatabaseNamesSQL);
            else
            {
                List<string> result = new List<string>();

                DataTable metaTable = CallGetSchema(fActualConnection, "Databases");

                if (metaTable != null)
                {
                    foreach (DataRow row in metaTable.Select())
                        result.Add(row["database_name"].ToString());
                }

                return result;
            }
        }

        public List<string> GetTableNames()
        {
            CheckConnected(true);

            if (!string.IsNullOrEmpty(DatabaseProfile.GetTableNamesSQL))
            {
                // The profile SQL is a format string whose {0} receives the database name, which
                // may be null.
                return FetchObjectNames(string.Format(DatabaseProfile.GetTableNamesSQL, GetDatabaseName()));
            }
            else
            {
                var result = new List<string>();

                DataTable metaTable = CallGetSchema(fActualConnection, "Tables");

                if (metaTable != null)
                {
                    // Keeps rows typed as tables and in the current catalog; rows without a type
                    // or catalog column pass those checks.
                    foreach (DataRow row in metaTable.Select())
                    {
                        // Providers other then SQLServer provider use 'TABLE' instead of 'BASE TABLE'
                        if (!CheckDatabaseObjectType(row, "table_type", "BASE TABLE")
                         && !CheckDatabaseObjectType(row, "table_type", "TABLE"))
                            continue;

                        if (!CheckDatabaseObjectCatalog(row, "table_catalog", GetDatabaseName()))
                            continue;

                        result.Add(GetDatabaseObjectName(row, "table_schema", "table_name"));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Same filtering as GetTableNames but keeps only rows typed VIEW.
        /// </summary>
        public List<string> GetViewNames()
        {
            CheckConnected(true);

            if (!string.IsNullOrEmpty(DatabaseProfile.GetViewsNamesSQL))
            {
                return FetchObjectNames(string.Format(DatabaseProfile.GetViewsNamesSQL, GetDatabaseName()));
            }
            else
            {
                DataTable metaTable;
                // When reading "Views" throws, "Tables" is read instead and filtered by type VIEW,
                // which yields views only if that collection lists them.
                try
                {
                    metaTable = CallGetSchema(fActualConnection, "Views");
                }
                catch (Exception)
                {
                    // 'Views' meta data might not be supported by some providers. Use 'Tables' meta data instead.
                    metaTable = CallGetSchema(fActualConnection, "Tables");
                }

                var result = new List<string>();

                if (metaTable != null)
                {
                    foreach (DataRow row in metaTable.Select())
                    {
                        if (!CheckDatabaseObjectType(row, "table_type", "VIEW"))
                            continue;

                        if (!CheckDatabaseObjectCatalog(row, "table_catalog", GetDatabaseName()))
                            continue;

                        result.Add(GetDatabaseObjectName(row, "table_schema", "table_name"));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Uses the profile SQL when present; otherwise reads the "Procedures" collection,
        /// returning null rather than an empty list when the connection is not a DbConnection.
        /// </summary>
        public List<string> GetStoredProcedureNames()
        {
            CheckConnected(true);

            if (!string.IsNullOrEmpty(DatabaseProfile.GetStoredProcedureNamesSQL))
            {
                return FetchObjectNames(string.Format(DatabaseProfile.GetStoredProcedureNamesSQL, GetDatabaseName()));
            }
            else
            {
                if (!(fActualConnection is DbConnection))
                    return default;

                DataTable metaTable = CallGetSchema(fActualConnection, "Procedures");

                var result = new List<string>();

                if (metaTable != null)
                {
                    foreach (DataRow row in metaTable.Select())
                    {
                        // Collections without procedure_name are read through the routine_*
                        // columns; otherwise the procedure_* columns are used.
                        if (!metaTable.Columns.Contains("procedure_name"))
                        {
                            if (!CheckDatabaseObjectCatalog(row, "routine_catalog", GetDatabaseName()))
                                continue;

                            result.Add(GetDatabaseObjectName(row, "routine_schema", "routine_name"));
                        }
                        else
                        {
                            if (!CheckDatabaseObjectCatalog(row, "procedure_catalog", GetDatabaseName()))
                                continue;

                            result.Add(GetDatabaseObjectName(row, "procedure_schema", "procedure_name"));
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Builds field definitions in up to three passes and then refines them from the reader's
        /// schema table: the first pass only captures key metadata, the second loads the result
        /// columns, and the third runs only when the second found no fields.
        /// </summary>
        public SchemaFieldCollection GetTableFields(string tableText, bool isTableNameProvided, SchemaParameterCollection parameters)
        {
            CheckConnected(true);

            SchemaFieldCollection result = new SchemaFieldCollection();

            string tableName;

            // With parameters the text is used as-is; a bare table name becomes a query whose
            // WHERE 1=0 returns column structure without rows, and other SQL gets default
            // parameter values from the parser.
            if (parameters?.Count > 0)
            {
                tableName = tableText;
            }
            else
            {
                if (isTableNameProvided)
                    tableName = $"SELECT * FROM {DatabaseProfile.QuoteIdentifier(tableText)} WHERE 1=0";
                else
                {
                    tableName = fParametersParser.SetDefaultParameterValues(tableText, ':', DatabaseProfile.QuotingIdentifiers, '\'');
                }
            }

            // Pass one runs with KeyInfo to obtain the schema table used to refine fields at the
            // end; any error leaves it null and only skips that refinement.
            DataTable metaTable = null;
            try
            {
                using (var command = NewCommand(tableName, CommandType.Text, parameters, ""))
                {
                    RearrangeCommandParameters(command);

                    using (var reader = command.ExecuteReader(CommandBehavior.KeyInfo))
                        metaTable = reader?.GetSchemaTable();
                }
            }
            catch (Exception)
            {
            }

            // Pass two executes the query and keeps only columns whose .NET type maps to a
            // DataType; any error leaves the result empty for pass three.
            try
            {
                using (var command = NewCommand(tableName, CommandType.Text, parameters, ""))
                {
                    foreach (IDbDataParameter parameter in command.Parameters)
                    {
                        // Input and InputOutput parameters are set to DBNull through
                        // SetParameterValue so the query can run without caller values.
                        if (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput)
                            SetParameterValue(parameter, null);
                    }

                    RearrangeCommandParameters(command);

                    using (var reader = command.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        var dataTable = new DataTable();
                        dataTable.Load(reader);
                        foreach (DataColumn column in dataTable.Columns)
                        {
                            if (FieldUtils.CanConvertTypeToDataType(column.DataType, false))
                                result.AddFromColumn(column);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Pass three reads field types directly from the reader; unlike the passes above its
            // errors propagate to the caller.
            if (result.Count == 0)
            {
                using (var command = NewCommand(tableName, CommandType.Text, parameters, ""))
                {
                    foreach (IDbDataParameter parameter in command.Parameters)
                    {
                        if (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput)
                            SetParameterValue(parameter, null);
                    }

                    RearrangeCommandParameters(command);

                    using (var reader = command.ExecuteReader())
                    {
                        int cntOfFields = reader.FieldCount - 1;
                        for (int currentFieldId = 0; currentFieldId <= cntOfFields; currentFieldId++)
                        {
                            Type type = reader.GetFieldType(currentFieldId);
                            if (!FieldUtils.CanConvertTypeToDataType(type, false))
                                continue;

                            string fieldName = reader.GetName(currentFieldId);

                            // Readers give no length here, so string fields get 4096 and all other
                            // types 0; pass one's ColumnSize replaces these when available.
                            int size = type == typeof(string) ? 4096 : 0;
                            result.Add(new SchemaField(fieldName, FieldUtils.TypeToDataType(type, false), size, default(BlobType)));
                        }
                    }
                }
            }

            // Refines fields by matching schema table rows to collected fields by column name;
            // rows with no matching field are skipped, and each optional column is applied only
            // when present and non-null.
            if (metaTable != null && metaTable.Columns.Contains(SchemaTableColumn.ColumnName))
            {
                bool hasSize = metaTable.Columns.Contains(SchemaTableColumn.ColumnSize);
                bool hasAllowNull = metaTable.Columns.Contains(SchemaTableColumn.AllowDBNull);
                bool hasIsReadOnly = metaTable.Columns.Contains(SchemaTableOptionalColumn.IsReadOnly);
                bool hasIsKey = metaTable.Columns.Contains(SchemaTableColumn.IsKey);
                bool hasIsAutoIncrement = metaTable.Columns.Contains(SchemaTableOptionalColumn.IsAutoIncrement);
                bool hasPrecision = metaTable.Columns.Contains(SchemaTableColumn.NumericPrecision);
                bool hasScale = metaTable.Columns.Contains(SchemaTableColumn.NumericScale);
                bool hasDataTypeName = metaTable.Columns.Contains("DataTypeName");
                bool hasProviderType = metaTable.Columns.Contains(SchemaTableOptionalColumn.ProviderSpecificDataType);

                int cntOfFields = metaTable.Rows.Count - 1;
                for (int currentFieldId = 0; currentFieldId <= cntOfFields; currentFieldId++)
                {
                    DataRow row = metaTable.Rows[currentFieldId];

                    SchemaField field = result.FindItem(Convert.ToString(row[SchemaTableColumn.ColumnName]));
                    if (field == null)
                        continue;

                    if (hasSize==true && RowContainsHeader(row,SchemaTableColumn.ColumnSize) == true)
                        field.Size = Convert.ToInt32(row[SchemaTableColumn.ColumnSize]);

                    if (field.DataType == DataType.Decimal)
                    {
                        if (hasPrecision && RowContainsHeader(row,SchemaTableColumn.NumericPrecision))
                            field.DecimalPrecision = Convert.ToInt32(row[SchemaTableColumn.NumericPrecision]);
                        if (hasScale && RowContainsHeader(row,SchemaTableColumn.NumericScale))
                            field.DecimalScale = Convert.ToInt32(row[SchemaTableColumn.NumericScale]);
                    }

                    // For providers reporting SqlString or SqlMoney, DataTypeName CHAR, VARCHAR or
                    // TEXT turns WideString into String and any other matched type into Memo,
                    // while MONEY or SMALLMONEY becomes Currency.
                    if (hasProviderType && hasDataTypeName && (field.DataType == DataType.WideString || field.DataType == DataType.WideMemo || field.DataType == DataType.Decimal))
                    {
                        string providerTypeName = Convert.ToString(row["ProviderSpecificDataType"]);
                        if (Array.IndexOf(new[] { "System.Data.SqlTypes.SqlString", "System.Data.SqlTypes.SqlMoney" }, providerTypeName) != -1)
                        {
                            string dataTypeName = Convert.ToString(row["DataTypeName"]);
                            if (Array.IndexOf(new[] { "CHAR", "VARCHAR", "TEXT" }, dataTypeName.ToUpperInvariant()) != -1)
                                field.DataType = field.DataType == DataType.WideString ? DataType.String : DataType.Memo;
                            else if (Array.IndexOf(new[] { "MONEY", "SMALLMONEY" }, dataTypeName.ToUpperInvariant()) != -1)
                                field.DataType = DataType.Currency;
                        }
                    }

                    // AllowDBNull is inverted into Required: AllowDBNull false means the field is
                    // required.
                    if (hasAllowNull && RowContainsHeader(row,SchemaTableColumn.AllowDBNull))
                        field.Required = !Convert.ToBoolean(row[SchemaTableColumn.AllowDBNull]);
                    if (hasIsReadOnly && RowContainsHeader(row, SchemaTableOptionalColumn.IsReadOnly))
                        field.ReadOnly = Convert.ToBoolean(row[SchemaTableOptionalColumn.IsReadOnly]);
                    if (hasIsKey && RowContainsHeader(row, SchemaTableColumn.IsKey))
                        field.InPrimaryKey = Convert.ToBoolean(row[SchemaTableColumn.IsKey]);
                    // Any non-null IsAutoIncrement value clears ReadOnly set just above; a true
                    // value turns Integer or SmallInt into AutoInc and LargeInt into LargeAutoInc,
                    // leaving other types unchanged.
                    if (hasIsAutoIncrement && RowContainsHeader(row, SchemaTableOptionalColumn.IsAutoIncrement))
                    {
                        field.ReadOnly = false;
                        if (Convert.ToBoolean(row[SchemaTableOptionalColumn.IsAutoIncrement]))
                        {
                            if (field.DataType == DataType.Integer || field.DataType == DataType.SmallInt)
                                field.DataType = DataType.AutoInc;
                            else if (field.DataType == DataType.LargeInt)
                                field.DataType = DataType.LargeAutoInc;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Dispatches on whether the text is a procedure name (derived through the command builder)
        /// or SQL (parsed for ':' markers).
        /// </summary>
        public SchemaParameterCollection GetCommandParams(string commandText, bool isStoredProcedureNameProvided)
        {
            if (isStoredProcedureNameProvided)
                return GetStoredProcedureParams(commandText);
            else
                return GetSQLCommandParams(commandText);
        }

        /// <summary>
        /// Returns an empty collection when the profile has no foreign-key SQL; otherwise each row
        /// must be "masterTable;masterFields;detailTable;detailFields;name".
        /// </summary>
        public SchemaRelationshipCollection GetForeignKeys()
        {
            CheckConnected(true);

            SchemaRelationshipCollection result = new SchemaRelationshipCollection(true);

            if (string.IsNullOrEmpty(DatabaseProfile.GetForeignKeysSQL))
                return result;

            IList<string> strings = FetchObjectNames(string.Format(DatabaseProfile.GetForeignKeysSQL,GetDatabaseName()));
            if (strings != null)
            {
                foreach (string str in strings)
                {
                    string[] parts = str.Split(';');
                    // Rows that do not split into exactly five parts are skipped.
                    if (parts?.Length != 5)
                        continue; // !!! ignoring wrong query outputs

                    SchemaRelationship relationship;
                    // Rows sharing a relationship name merge into one entry: "A;id1;B;a1;FK" then
                    // "A;id2;B;a2;FK" give MasterFields "id1;id2" and DetailFields "a1;a2".
                    if (!result.FindItem(parts[4]?.Trim(), out relationship))
                    {
                        relationship = new SchemaRelationship();
                        relationship.MasterDataTableName = parts[0]?.Trim();
                        relationship.MasterFields = parts[1]?.Trim();
                        relationship.DetailDataTableName = parts[2]?.Trim();
                        relationship.DetailFields = parts[3]?.Trim();
                        relationship.Name = parts[4]?.Trim();
                        result.Add(relationship);
                    }
                    else
                    {
                        relationship.MasterFields = relationship.MasterFields + ";" + parts[1]?.Trim();
                        relationship.DetailFields = relationship.DetailFields + ";" + parts[3]?.Trim();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Generators are listed only through profile SQL; without it the result is an empty list.
        /// </summary>
        public List<string> GetGeneratorNames()
        {
            CheckConnected(true);

            return string.IsNullOrEmpty(DatabaseProfile.GetGeneratorNamesSQL) ? new List<string>() : FetchObjectNames(string.Format(DatabaseProfile.GetGeneratorNamesSQL, GetDatabaseName()));
        }

        /// <summary>
        /// Shorthand with no parameters and an empty dynamic where, so a "{WHERE}" macro in the SQL
        /// expands to "(1=1)".
        /// </summary>
        public IDbCommand NewCommand(string sql, CommandType commandType = CommandType.Text) => NewCommand(sql, commandType, null, String.Empty);

        /// <summary>
        /// Central command builder used by every query in the class: requires an open connection,
        /// applies the timeout, expands macros, translates parameter markers, attaches the
        /// innermost transaction and recreates schema parameters.
        /// </summary>
        public IDbCommand NewCommand(string sql, CommandType commandType, SchemaParameterCollection parameters,
            string dynamicWhere)
        {
            CheckConnected(true);

            IDbCommand result = CreateCommand();
            result.CommandTimeout = CommandTimeout;
            result.CommandType = commandType;

            // The "{WHERE}" check ignores case; a non-empty dynamic where without that marker
            // raises DAException before any macro work.
            if (!sql.ToUpperInvariant().Contains("{WHERE}") && !string.IsNullOrEmpty(dynamicWhere))
                throw new DAException("DataTable does not support Dynamic Where.");

            if (DatabaseProfile.MacroProcessor != null)
            {
                SqlMacroProcessor macroProcessor = DatabaseProfile.MacroProcessor;

                // The handler and the "where" value are both set before every Eval, so the
                // processor expands this command with this connection's settings.
                if (CustomMacroHandler != null)
                    macroProcessor.CustomMacroHandler = CustomMacroHandler;
                else
                    macroProcessor.CustomMacroHandler = DefaultCustomMacroHandler;

                var variable = macroProcessor.FindVariable("where");
                if (variable == null)
                {
                    variable = macroProcessor.AddVariable("where");
                }
                // An empty dynamic where becomes the always-true "(1=1)", so SQL containing the
                // where macro stays valid when no filter is given.
                variable.Value = string.IsNullOrEmpty(dynamicWhere) ? "(1=1)" : dynamicWhere;

                sql = macroProcessor.Eval(sql, '\'');
            }
            else if (!string.IsNullOrEmpty(dynamicWhere))
                throw new DAException("Cannot add Dynamic Where conditions. Macro Processor is not defined for connection: " + Name);

            // Markers are translated after macro expansion, so parameter markers produced by
            // macros are translated too.
            result.CommandText = TranslateParameterizedSql(sql);

            if (InTransaction)
                result.Transaction = CurrentTransaction;

            // Parameters are recreated only for a non-empty collection; a null or empty one leaves
            // the command without parameters.
            if (parameters?.Count > 0)
                ServiceSchema.RecreateCommandParameters(this, result, parameters);

            return result;
        }

        public DataTable NewDataTable(string sql, string tableName, bool fillData = true, bool fillSchema = true) => NewDataTable(sql, null, tableName, fillData, fillSchema);


        /// <summary>
        /// Caller-supplied DbParameters are added unchanged and every row is loaded into a new
        /// table named tableName.
        /// </summary>
        public DataTable NewDataTable(string sql, DbParameter[] parameters, string tableName, bool fillData = true, bool fillSchema = true)
        {
            DataTable result;

            using (var command = NewCommand(sql, CommandType.Text))
            {
                if (parameters != null)
                {
                    foreach (var parameter in parameters)
                        command.Parameters.Add(parameter);
                }

                using (var reader = command.ExecuteReader())
                {
                    result = new DataTable(tableName);
                    result.Load(reader);
                }
            }

            return result;
        }

        #endregion


        #region Command and SQL Parameters Helpers

        /// <summary>
        /// Passes only the first character of ParameterSQLSymbol to the parser; when the provider
        /// defines no symbol the SQL is returned untouched.
        /// </summary>
        public string TranslateParameterizedSql(string sql)
        {
            if (!string.IsNullOrEmpty(DataProviderInfo.ParameterSQLSymbol))
                return fParametersParser.ReplaceParameterSymbol(sql, DataProviderInfo.ParameterSQLSymbol[0], '\'');
            else
                return sql;
        }

        /// <summary>
        /// Only text commands for providers not using by-name binding are touched: parameters are
        /// reordered, and copied when needed, to follow their order of use in the SQL.
        /// </summary>
        public void RearrangeCommandParameters(IDbCommand command)
        {
            if (command.CommandType != CommandType.Text)
                return;

            if (DataProviderInfo.ParameterHandling == ParameterHandling.ByName)
                return;

            // fetching the order of parameters being used in the SQL (something like ':parm1 ... :parm2 ... :parm1')
            IList<string> paramNames = null;
            // Sequential providers get their markers rewritten by the parser, which fills
            // paramNames in order of use; the others only collect the names and translate the
            // symbol.
            if (DataProviderInfo.ParameterHandling == ParameterHandling.Sequential)
            {
                paramNames = new List<string>();
                command.CommandText = fParametersParser.ReplaceSequentialParameters(command.CommandText, paramNames, DataProviderInfo.ParameterSQLSymbol[0], new char[] { }, '\'', DataProviderInfo.ParameterSQLSymbol);
            }
            else
            {
                paramNames = fParametersParser.GetParameterNames(command.CommandText, DataProviderInfo.ParameterSQLSymbol[0], new char[] { }, '\'', true, false);
                command.CommandText = TranslateParameterizedSql(command.CommandText);
            }

            // Snapshot of the existing parameters, taken before the collection is cleared and
            // refilled below.
            IDataParameter[] parameters = new IDataParameter[command.Parameters.Count];
            //copying parameters to the array
            if (command.Parameters != null)
            {
                int i = 0;
                foreach (var parameter in command.Parameters)
                {
                    if (parameter is IDataParameter item)
                    {
                        parameters[i] = item;
                    }

                    i++;
                }
            }

            // Copies are needed when the counts differ, e.g. ":p1 ... :p2 ... :p1" gives three
            // uses for two parameters, so each use gets its own parameter.
            bool createNew = parameters.Length != paramNames.Count;

            command.Parameters.Clear();

            // now paste the parameters in the order order they are used
            for (int i = 0; i <= paramNames.Count - 1; i++)
            {
                for (int j = 0; j <= parameters.Length - 1; j++)
                {
                    // Matches either the bare name or the name with the provider prefix; the first
                    // match is taken and names not found in the parameter list are left out.
                    if (parameters[j].ParameterName == paramNames[i] || parameters[j].ParameterName == DataProviderInfo.ParameterNameSymbol + paramNames[i])
                    {
                        IDataParameter temp;
                        if (createNew)
                        {
                            var parm = parameters[j];
                            temp = command.CreateParameter();
                            // Copied input parameters are renamed by use position, e.g.
                            // Parameter0, Parameter1, Parameter2 for the three uses above; other
                            // directions keep their names.
                            temp.ParameterName = parm.Direction == ParameterDirection.Input ? $"Parameter{i}" : parm.ParameterName;
                            temp.Value = parm.Value;
                            temp.Direction = parm.Direction;
                        }
                        else
                            temp = parameters[j];

                        command.Parameters.Add(temp);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Converts a value for the parameter's DbType: null becomes DBNull, a string for a Guid
        /// parameter is parsed into a Guid, and XML becomes text from OuterXml or ToString.
        /// </summary>
        public void SetParameterValue(IDataParameter parameter, object value)
        {
            object result;
            if (value != null)
            {
                if (parameter.DbType == DbType.Guid && value.GetType() == typeof(string))
                    result = new Guid(value as string);
                else if (parameter.DbType == DbType.Xml)
                {
                    if (value is XmlElement element)
                        result =
                            element.OuterXml;
                    else
                        result = value.ToString();
                }
                else
                    result = value;
            }
            else
                result = DBNull.Value;

            // Xml parameters are switched to String even for null values, because the value stored
            // is always text or DBNull.
            if (parameter.DbType == DbType.Xml)
                parameter.DbType = DbType.String;

            parameter.Value = result;
        }

        #endregion

        #region ISQLNamedParametersParser Members


        #endregion
        #region Static
        #region Methods

        /// <summary>
        /// True when the row's cell for that column holds a value, i.e. is neither null nor DBNull;
        /// the column itself must exist or the indexer throws.
        /// </summary>
        private static bool RowContainsHeader(DataRow row, string fieldName)
        {
            var value = row[fieldName];
            return value != null && value!=DBNull.Value;
        }

        #endregion
        #endregion
        #endregion
        #endregion
    }
}
