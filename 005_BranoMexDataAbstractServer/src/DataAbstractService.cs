using System;
using System.Xml;
using System.Text;
using System.Data;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Server.DASQL;
using BinaryExpression = BranoMex.DataAbstract.Expressions.BinaryExpression;
using BinaryOperator = BranoMex.DataAbstract.Expressions.BinaryOperator;

using BranoMex.SDK;
using BranoMex.SDK.Types;
using BranoMex.SDK.Server;
using BranoMex.Common;
using BranoMex.Common.Xml;
using BranoMex.Common.Collections;
using System.IO;

namespace BranoMex.DataAbstract.Server
{
    /// <summary>
    /// Represents a data service that implements the DataAbstract framework.
    /// </summary>
	[Abstract]
	[Service(Name="DataAbstractService", InvokerClass=typeof(DataAbstractService_Invoker))]
    [BranoMex.SDK.Server.ClassFactories.StandardClassFactory]
	public partial class DataAbstractService : BranoMex.SDK.Server.Service, IDataAbstractService, IServiceHttpInfo, IDataAbstractLocalServiceAccess, BranoMex.DataAbstract.Server.IDataAbstractServiceEvents, BranoMex.DataAbstract.Server.DASQL.IDataAbstractServiceQueryValidatorEvents, ISimpleDataAbstractService
	{
        #region Private constants

        /// <summary>
        /// Also used by GetConnection to recognise a connection whose timeout has not been changed.
        /// </summary>
        const int DEFAULT_CONNECTION_TIMEOUT = 30;

        #endregion
        
        #region Fields

        /// <summary>
        /// Whether a connection should be acquired for database IO.
        /// </summary>
        private bool fAcquireConnection;

        /// <summary>
        /// The name to connect.
        /// </summary>
        private string fConnectionName; 

        /// <summary>
        /// The connection timeout.
        /// </summary>
        int _connectionTimeout;

        /// <summary>
        /// Whether execution of arbitrary commands (stored procedures, etc.) is permited
        /// </summary>
        private bool fAllowExecuteCommands;

        /// <summary>
        /// Whether execution of direct SQL is permited
        /// </summary>
        private bool fAllowExecuteSQL;

        /// <summary>
        /// Whether execution of DASql is allowed.
        /// </summary>
        private bool fAllowExecuteDASQL = true;

        /// <summary>
        /// Whether general data access should be allowed
        /// </summary>
        private bool fAllowDataAccess = true;

        /// <summary>
        /// Whether general data updates should be allowed
        /// </summary>
        private bool fAllowUpdates = true;

        /// <summary>
        /// Whether schema access should be allowed
        /// </summary>
        private bool fAllowSchemaAccess = true; 
        
        /// <summary>
        /// Whether schema access should be allowed via HTTP
        /// </summary>
        private bool fAllowHttpSchemaAccess = true;

        /// <summary>
        /// Whether DynamicSelectFieldNames can be done
        /// </summary>
        private bool fAllowDynamicSelect = true;

        /// <summary>
        /// Whether adding WhereClause in DynamicWhere can be done
        /// </summary>
        private bool fAllowDynamicWhere = true;

        /// <summary>
        /// Whether addding custom SQL macros is allowed
        /// </summary>
        private bool fAllowCustomSqlMacros;

        /// <summary>
        /// The ServiceSchema of this service.
        /// </summary>
        private ServiceSchema fServiceSchema;

        /// <summary>
        /// DataStreamer for this instance of the service.
        /// </summary>
        private BranoMex.DataAbstract.DataStreamer fServiceDataStreamer;

        /// <summary>
        /// The schema name for <see cref="InitializeServiceSchema()"/> to use. If empty, the Component Name, then the Class Name, will be used.
        /// </summary>
        private string fServiceSchemaName = "";

        /// <summary>
        /// Whether <see cref="BusinessProcessor"/>s have been registered with this service. Services with no BusinessProcessors will auto-create one per table.
        /// </summary>
        private bool fBusinessProcessorsRegistered;

        /// <summary>
        /// Whether BusinessProcessors should be auto-created for tables without one.
        /// </summary>
        private bool fAutoCreateBusinessProcessors = true;

        /// <summary>
        /// Whether each and every Delta in an UpdateData call should be Processed (auto-created Business Objects where needed) or only the ones referenced by the schema update rules.
        /// </summary>
        private bool fProcessAllDeltas = true;

        /// <summary>
        /// The list of registered BusinessProcessors.
        /// </summary>
        private readonly IDictionary<string, BusinessProcessor> fBusinessProcessors = new Dictionary<string, BusinessProcessor>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Filled in by SetupDASqlProcessor on activation when it was not assigned before.
        /// </summary>
        private DASqlProcessor fDASqlProcessor;
        private IScriptProvider fScriptProvider;
        private IScriptDebugger fScriptDebugger;
        /// <summary>
        /// Created once and reused; GetScriptContext only re-points it at the current session.
        /// </summary>
        private IServerScriptContext fScriptContext;


        /// <summary>
        /// Fires before the GetSchema operation is performed.
        /// </summary>
        private DataAbstractServiceGetSchemaEventHandler BeforeGetSchemaEvent;

        /// <summary>
        /// Fires after the GetSchema operation is performed.
        /// </summary>
        private DataAbstractServiceAfterGetSchemaEventHandler AfterGetSchemaEvent;

        /// <summary>
        /// Fires before the GetData operation is performed.
        /// </summary>
        private DataAbstractServiceGetDataEventHandler BeforeGetDataEvent;

        /// <summary>
        /// Fires after the GetData operation is performed.
        /// </summary>
        private DataAbstractServiceGetDataEventHandler AfterGetDataEvent;

        /// <summary>
        /// Fires before the data is collected for a specific table.
        /// </summary>
        private BeforeGetTableDataEventHandler BeforeGetTableDataEvent;

        /// <summary>
        /// Fires before the UpdateData operation is performed.
        /// </summary>
        private DataAbstractServiceUpdateDataEventHandler BeforeUpdateDataEvent;

        /// <summary>
        /// Fires after the UpdateData operation is performed.
        /// </summary>
        private DataAbstractServiceUpdateDataEventHandler AfterUpdateDataEvent;

        /// <summary>
        /// Fires when the UpdateData operation is aborted by an error.
        /// </summary>
        private DataAbstractServiceUpdateDataEventHandler UpdateDataErrorEvent;

        /// <summary>
        /// Fires before the ExecuteCommand operation is performed.
        /// </summary>
        private DataAbstractServiceExecuteCommandEventHandler BeforeExecuteCommandEvent;

        /// <summary>
        /// Fires after the ExecuteCommand operation is performed.
        /// </summary>
        private DataAbstractServiceExecuteCommandEventHandler AfterExecuteCommandEvent;

        /// <summary>
        /// Fires when a User-Managed connection is acquired
        /// </summary>
        private BeforeAcquireConnectionEventHandler BeforeAcquireConnectionEvent;

        /// <summary>
        /// Fires when a User-Managed connection is acquired
        /// </summary>
        private ConnectionOperationEventHandler AfterAcquireConnectionEvent;

        /// <summary>
        /// Fires when a User-Managed connection is about to be released
        /// </summary>
        private ConnectionOperationEventHandler BeforeReleaseConnectionEvent;

        /// <summary>
        /// Fires when a User-Managed connection has been released
        /// </summary>
        private ConnectionOperationEventHandler AfterReleaseConnectionEvent;

        /// <summary>
        /// Fires when a User-Managed transaction is about to be started
        /// </summary>
        private TransactionOperationEventHandler BeforeBeginTransactionEvent;

        /// <summary>
        /// Fires when a User-Managed transaction has been started
        /// </summary>
        private TransactionOperationEventHandler AfterBeginTransactionEvent;

        /// <summary>
        /// Fires when a User-Managed transaction is about to be commited
        /// </summary>
        private TransactionOperationEventHandler BeforeCommitTransactionEvent;

        /// <summary>
        /// Fires when a User-Managed transaction has been commited
        /// </summary>
        private TransactionOperationEventHandler AfterCommitTransactionEvent;

        /// <summary>
        /// Fires when a User-Managed transaction is about to be rolled back
        /// </summary>
        private TransactionOperationEventHandler BeforeRollBackTransactionEvent;

        /// <summary>
        /// Fires when a User-Managed transaction has been rolled back
        /// </summary>
        private TransactionOperationEventHandler AfterRollBackTransactionEvent;

        /// <summary>
        /// Fires when the service schema is about to be sought.
        /// </summary>
        private BeforeFindServiceSchemaEventHandler BeforeFindServiceSchemaEvent;

        /// <summary>
        /// Fires when the service schema has been sought.
        /// </summary>
        private ServiceSchemaOperationEventHandler AfterFindServiceSchemaEvent;

        /// <summary>
        /// Fires after a BusinessProcessor has been adto-created for a Table while processing an IDataAbstractService.UpdateData request
        /// </summary>
        private BusinessProcessorAutoCreatedEventHandler AfterAutoCreateBusinessProcessorEvent;



        /// <summary>
        /// Fires before a IDbCommand.ExecuteReader
        /// </summary>
        private BeforeExecutingGetDataReaderEventHandler BeforeExecutingGetDataReaderEvent;

        /// <summary>
        /// Fires when a Schema Table is being accessed
        /// </summary>
        private EventHandler<ValidateSchemaObjectAccessEventArgs> ValidateDataTableAccessEvent;

        /// <summary>
        /// Fires when a Schema Command is being executed
        /// </summary>
        private EventHandler<ValidateSchemaObjectAccessEventArgs> ValidateCommandExecutionEvent;

        /// <summary>
        /// Fires when a Direct SQL is being executed
        /// </summary>
        private EventHandler<ValidateDirectSQLAccessEventArgs> ValidateDirectSQLAccessEvent;



        /// <summary>
        /// Fires before a <see cref="BusinessProcessor"/> is processing a <see cref="Delta"/>.
        /// </summary>
        private EventHandler<DeltaEventArgs> BeforeProcessDeltaEvent;

        /// <summary>
        /// Fires after a <see cref="BusinessProcessor"/> has processed a <see cref="Delta"/>.
        /// </summary>
        private EventHandler<DeltaEventArgs> AfterProcessDeltaEvent;

        /// <summary>
        /// Fires before a <see cref="DeltaChange"/> is processed.
        /// </summary>
        private EventHandler<DeltaChangeEventArgs> BeforeProcessChangeEvent;

        /// <summary>
        /// Fires after a <see cref="DeltaChange"/> has been processed.
        /// </summary>
        private EventHandler<DeltaChangeEventArgs> AfterProcessChangeEvent;

        /// <summary>
        /// Fires after a <see cref="IDbCommand"/> has been generated from a <see cref="IBusinessProcessorSqlProvider"/> (before the command has been executed).
        /// </summary>
        private SqlGenerationEventHandler AfterSqlGenerationEvent;

        /// <summary>
        /// Fires after a <see cref="DeltaChange"/> fails to be processed properly.
        /// </summary>
        private EventHandler<DeltaChangeErrorEventArgs> ProcessErrorEvent;

        /// <summary>
        /// Fires when unknown macro is encountered during SQL generation.
        /// </summary>
        private EventHandler<CustomSqlMacroEventArgs> UnknownSqlMacroIdentifierEvent;

        /// <summary>
        /// Whether to automatically rollback the transaction if an error occurs during UpdateData.
        /// </summary>
        bool fRollbackUpdatesOnError = false;

        #endregion
        
        #region Overrides
        #region Components

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
		/// <summary>
		/// Acquired in InternalActivate and released in InternalDeactivate. BeginTransaction may
		/// replace it with a fresh connection, and validation handlers may substitute another one.
		/// </summary>
		private IAbstractConnection fConnection;

		/// <summary>
		/// Designer support - required method - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}

		#endregion
		#region Constructors

        /// <summary>
        /// Initializes a new <see cref="DataAbstractService"/>.
        /// </summary>
		public DataAbstractService() : this(null, null) {}

        /// <summary>
        /// Initializes a new <see cref="DataAbstractService"/> with a <see cref="ISessionManager"/>.
        /// </summary>
		public DataAbstractService(ISessionManager sessionManager) : this(sessionManager, null) {}
		
        /// <summary>
        /// Initializes a new <see cref="DataAbstractService"/> with a <see cref="ISessionManager"/> and <see cref="IEventSinkManager"/>.
        /// </summary>
		public DataAbstractService(ISessionManager sessionManager, IEventSinkManager eventManager) : base(sessionManager, eventManager)
		{
			// Every constructor ends here, and the switches below are set again explicitly after
			// InitializeComponent.
			this.InitializeComponent();

			fAcquireConnection = false;
			fConnectionName = "";
			_connectionTimeout = DEFAULT_CONNECTION_TIMEOUT;
			fAllowExecuteCommands = false;
			fAllowExecuteSQL = false;
			fAllowExecuteDASQL = true;
			fAllowDataAccess = true;
			fAllowUpdates = true;
			fAllowSchemaAccess = true;
			fAllowHttpSchemaAccess = true;
			fAllowDynamicSelect = true;
			fAllowDynamicWhere = true;
			fAllowCustomSqlMacros = false;
			fServiceSchemaName = "";
			fBusinessProcessorsRegistered = false;
			fAutoCreateBusinessProcessors = true;
			fProcessAllDeltas = true;
			fRollbackUpdatesOnError = false;
		}

		#endregion
		#region IDisposable
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion
		#region used for DI

		/// <summary>
		/// Called when the service has been activated for the client.
		/// </summary>
		protected override void InternalActivate(Guid sessionId)
		{
			// The order matters. The base activation binds the session first. Registering
			// processors accesses ServiceSchema and loads it. The connection is acquired last.
			base.InternalActivate(sessionId);

			SetupDASqlProcessor();

			if (!this.fBusinessProcessorsRegistered)
				RegisterAllBusinessProcessors();

			this.fConnection = this.GetConnection();
		}

		/// <summary>
		/// Called when the service has been deactivated for the client.
		/// </summary>
		protected override void InternalDeactivate(Guid sessionId)
        {
            // The script debugger and script provider are cleared and the schema dropped, so the
            // next activation reloads them. The connection goes back through ReleaseConnection and
            // so to the pool.
            fScriptDebugger?.Unregister();

            ScriptProvider?.Clear();
            this.fServiceSchema = null;

            this.ReleaseConnection(this.fConnection);
            this.fConnection = null;

            base.InternalDeactivate(sessionId);
        }
        #endregion
        #endregion
        #region Public properties
        #region Common

        /// <summary>
        /// The name of the connection to obtain via Engine.AcquireConnection is AcquireConnection=True. If empty, the default connection will be used.
        /// <para>If the DAS file uses <b>Built-in</b> connection, this setting is ignored.</para>
        /// </summary>
        [Category("Connection")]
        [System.ComponentModel.DefaultValue("")]
        [TypeConverter("BranoMex.DataAbstract.Designtime.ConnectionNameTypeConverter, BranoMex.DataAbstract.DesignTime, Version=" + ReleaseInfo.Version + ", Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
        public string ConnectionName
        {
            get => fConnectionName;
            set => fConnectionName = value ?? "";
        }

        /// <summary>
        /// Whether this service manages its own connection. Use this if you need access to a connection object in your service.
        /// </summary>
        [Category("Connection")]
        [DefaultValue(false)]
        public bool AcquireConnection
        {
            get => fAcquireConnection;
            set => fAcquireConnection = value;
        }

        /// <summary>
        /// Whether to allow execution of arbitrary commands (stored procedures, etc.) via ExecuteCommand.
        /// </summary>
        [Category("Security")]
        [DefaultValue(false)]
        public bool AllowExecuteCommands
        {
            get => fAllowExecuteCommands;
            set => fAllowExecuteCommands = value;
        }

        /// <summary>
        /// Whether to allow execution of arbitrary SQL via SQLExecuteCommand.
        /// </summary>
        [Category("Security"), DefaultValue(false)]
        public bool AllowExecuteSQL
        {
            get => fAllowExecuteSQL;
            set => fAllowExecuteSQL = value;
        }


        /// <summary>
        /// Whether to allow execution of DASql
        /// </summary>
        [Category("Security"), DefaultValue(false)]
        public bool AllowExecuteDASQL
        {
            get => fAllowExecuteDASQL;
            set => fAllowExecuteDASQL = value;
        }

        /// <summary>
        /// Whether to allow any access to any data at all.
        /// </summary>
        [Category("Security"), DefaultValue(true)]
        public bool AllowDataAccess
        {
            get => fAllowDataAccess;
            set => fAllowDataAccess = value;
        }

        /// <summary>
        /// Whether to allow any kind of updates at all. This overrides  the server Schema Update Rules setting.
        /// </summary>
        [Category("Security"), DefaultValue(true)]
        public bool AllowUpdates
        {
            get => fAllowUpdates;
            set => fAllowUpdates = value;
        }

        /// <summary>
        /// Whether to allow any remote requests for Schema information (commands, queries).
        /// </summary>
        [Category("Security"), DefaultValue(true)]
        public bool AllowSchemaAccess
        {
            get => fAllowSchemaAccess;
            set => fAllowSchemaAccess = value;
        }

        /// <summary>
        /// Whether to allow any remote requests for Schema information (commands, queries) via HTTP.
        /// </summary>
        [Category("Security"), DefaultValue(true)]
        public bool AllowHttpSchemaAccess
        {
            get => fAllowHttpSchemaAccess;
            set => fAllowHttpSchemaAccess = value;
        }

        /// <summary>
        /// Whether to allow remote requests to specify DynamicSelectFieldNames in the BudinessProcesssor.
        /// </summary>
        [Category("Security"), DefaultValue(true)]
        public bool AllowDynamicSelect
        {
            get => fAllowDynamicSelect;
            set => fAllowDynamicSelect = value;
        }

        /// <summary>
        /// Whether to allow remote requests to specify a dynamic WHERE clause via GetData requests.
        /// </summary>
        [Category("Security"), DefaultValue(true)]
        public bool AllowDynamicWhere
        {
            get => fAllowDynamicWhere;
            set => fAllowDynamicWhere = value;
        }

        /// <summary>
        /// Whether to allow adding custom SQL macros in connections at the time of GetData and ExecuteCommand calls.
        /// </summary>
        [Category("Security"), DefaultValue(false)]
        public bool AllowCustomSqlMacros
        {
            get => fAllowCustomSqlMacros;
            set => fAllowCustomSqlMacros = value;
        }

        /// <summary>
        /// Whether BusinessProcessors should be auto-created for any incoming table.
        /// </summary>
        [Category("Updates"), DefaultValue(true)]
        public bool AutoCreateBusinessProcessors
        {
            get => fAutoCreateBusinessProcessors;
            set => fAutoCreateBusinessProcessors = value;
        }

        /// <summary>
        /// Whether each and every Delta in an UpdateData call should be Processed (auto-created BusinessProcessors when needed) or only the ones referenced by the schema update rules.
        /// <para>If set to True (default) each and every Delta will be processed after the Business Rules have been processed.</para>
        /// </summary>
        [Category("Updates")]
        [DefaultValue(true)]
        public bool ProcessAllDeltas
        {
            get => fProcessAllDeltas;
            set => fProcessAllDeltas = value;
        }

        /// <summary>
        /// Whether to automatically rollback the transaction if an error occurs during UpdateData.
        /// </summary>
        [Category("Updates")]
        [DefaultValue(false)]
        public bool RollbackUpdatesOnError
        {
            get => fRollbackUpdatesOnError;
            set => fRollbackUpdatesOnError = value;
        }

        /// <summary>
        /// Gets a dictionary of string keys [table names] and <see cref="BusinessProcessor"/>s defined for this service.
        /// <para>To add a new BusinessProcessor to this service, use <see cref="RegisterBusinessProcessor"/> and <see cref="UnregisterBusinessProcessor"/>.</para>
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDictionary<string, BusinessProcessor> BusinessProcessors => fBusinessProcessors;
        #endregion


        /// <summary>
        /// The connection timeout
        /// </summary>
        [Category("Connection")]
        [DefaultValue(DEFAULT_CONNECTION_TIMEOUT)]
        public int ConnectionTimeout
        {
            set
            {
                this._connectionTimeout = value;
                // Without a current connection, the value is only stored; GetConnection applies it
                // when a connection is acquired.
                if (this.fConnection == null)
                    return;
                this.fConnection.CommandTimeout = value;
            }
            get => _connectionTimeout;
        }

        /// <summary>
        /// Gets or sets the data connection of this Service.
        /// <para>You have to set <see cref="AcquireConnection"/> to True for this object to support a connection. Setting this property explicitly
        /// doesn't release a prviously acquired connection.</para>
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IAbstractConnection Connection
        {
            get => fConnection;
            set => fConnection = value;
        }

        #endregion
        #region Events
        #region General service events
        /// <summary>
        /// Fires before the GetSchema operation is performed.
        /// </summary>
        [Category("Business Logic")]
        public event DataAbstractServiceGetSchemaEventHandler BeforeGetSchema
        {
            add => BeforeGetSchemaEvent = Delegate.Combine(BeforeGetSchemaEvent, value) as DataAbstractServiceGetSchemaEventHandler;
            remove => BeforeGetSchemaEvent = Delegate.Remove(BeforeGetSchemaEvent, value) as DataAbstractServiceGetSchemaEventHandler;
        }

        /// <summary>
        /// Fires after the GetSchema operation is performed.
        /// </summary>
        [Category("Business Logic")]
        public event DataAbstractServiceAfterGetSchemaEventHandler AfterGetSchema
        {
            add => AfterGetSchemaEvent = Delegate.Combine(AfterGetSchemaEvent, value) as DataAbstractServiceAfterGetSchemaEventHandler;
            remove => AfterGetSchemaEvent = Delegate.Remove(AfterGetSchemaEvent, value) as DataAbstractServiceAfterGetSchemaEventHandler;
        }

        /// <summary>
        /// Fires before the GetData operation is performed.
        /// </summary>
        [Category("Business Logic")]
        public event DataAbstractServiceGetDataEventHandler BeforeGetData
        {
            add => BeforeGetDataEvent = Delegate.Combine(BeforeGetDataEvent, value) as DataAbstractServiceGetDataEventHandler;
            remove => BeforeGetDataEvent = Delegate.Remove(BeforeGetDataEvent, value) as DataAbstractServiceGetDataEventHandler;
        }

        /// <summary>
        /// Fires after the GetData operation is performed.
        /// </summary>
        [Category("Business Logic")]
        public event DataAbstractServiceGetDataEventHandler AfterGetData
        {
            add => AfterGetDataEvent = Delegate.Combine(AfterGetDataEvent, value) as DataAbstractServiceGetDataEventHandler;
            remove => AfterGetDataEvent = Delegate.Remove(AfterGetDataEvent, value) as DataAbstractServiceGetDataEventHandler;
        }

        /// <summary>
        /// Fires before the data is collected for a specific table.
        /// </summary>
        [Category("Business Logic")]
        public event BeforeGetTableDataEventHandler BeforeGetTableData
        {
            add => BeforeGetTableDataEvent = Delegate.Combine(BeforeGetTableDataEvent, value) as BeforeGetTableDataEventHandler;
            remove => BeforeGetTableDataEvent = Delegate.Remove(BeforeGetTableDataEvent, value) as BeforeGetTableDataEventHandler;
        }

        /// <summary>
        /// Fires before the UpdateData operation is performed.
        /// </summary>
        [Category("Business Logic")]
        public event DataAbstractServiceUpdateDataEventHandler BeforeUpdateData
        {
            add => BeforeUpdateDataEvent = Delegate.Combine(BeforeUpdateDataEvent, value) as DataAbstractServiceUpdateDataEventHandler;
            remove => BeforeUpdateDataEvent = Delegate.Remove(BeforeUpdateDataEvent, value) as DataAbstractServiceUpdateDataEventHandler;
        }

        /// <summary>
        /// Fires after the UpdateData operation is performed.
        /// </summary>
        [Category("Business Logic")]
        public event DataAbstractServiceUpdateDataEventHandler AfterUpdateData
        {
            add => AfterUpdateDataEvent = Delegate.Combine(AfterUpdateDataEvent, value) as DataAbstractServiceUpdateDataEventHandler;
            remove => AfterUpdateDataEvent = Delegate.Remove(AfterUpdateDataEvent, value) as DataAbstractServiceUpdateDataEventHandler;
        }

        /// <summary>
        /// Fires when the UpdateData operation is aborted by an error.
        /// </summary>
        [Category("Business Logic")]
        public event DataAbstractServiceUpdateDataEventHandler UpdateDataError
        {
            add => UpdateDataErrorEvent = Delegate.Combine(UpdateDataErrorEvent, value) as DataAbstractServiceUpdateDataEventHandler;
            remove => UpdateDataErrorEvent = Delegate.Remove(UpdateDataErrorEvent, value) as DataAbstractServiceUpdateDataEventHandler;
        }

        /// <summary>
        /// Fires before the ExecuteCommand operation is performed.
        /// </summary>
        [Category("Business Logic")]
        public event DataAbstractServiceExecuteCommandEventHandler BeforeExecuteCommand
        {
            add => BeforeExecuteCommandEvent = Delegate.Combine(BeforeExecuteCommandEvent, value) as DataAbstractServiceExecuteCommandEventHandler;
            remove => BeforeExecuteCommandEvent = Delegate.Remove(BeforeExecuteCommandEvent, value) as DataAbstractServiceExecuteCommandEventHandler;
        }

        /// <summary>
        /// Fires after the ExecuteCommand operation is performed.
        /// </summary>
        [Category("Business Logic")]
        public event DataAbstractServiceExecuteCommandEventHandler AfterExecuteCommand
        {
            add => AfterExecuteCommandEvent = Delegate.Combine(AfterExecuteCommandEvent, value) as DataAbstractServiceExecuteCommandEventHandler;
            remove => AfterExecuteCommandEvent = Delegate.Remove(AfterExecuteCommandEvent, value) as DataAbstractServiceExecuteCommandEventHandler;
        }


        /// <summary>
        /// Fires when a User-Managed connection is acquired
        /// </summary>
        [Category("Connection")]
        public event BeforeAcquireConnectionEventHandler BeforeAcquireConnection
        {
            add => BeforeAcquireConnectionEvent = Delegate.Combine(BeforeAcquireConnectionEvent, value) as BeforeAcquireConnectionEventHandler;
            remove => BeforeAcquireConnectionEvent = Delegate.Remove(BeforeAcquireConnectionEvent, value) as BeforeAcquireConnectionEventHandler;
        }

        /// <summary>
        /// Fires when a User-Managed connection is acquired
        /// </summary>
        [Category("Connection")]
        public event ConnectionOperationEventHandler AfterAcquireConnection
        {
            add => AfterAcquireConnectionEvent = Delegate.Combine(AfterAcquireConnectionEvent, value) as ConnectionOperationEventHandler;
            remove => AfterAcquireConnectionEvent = Delegate.Remove(AfterAcquireConnectionEvent, value) as ConnectionOperationEventHandler;
        }

        /// <summary>
        /// Fires when a User-Managed connection is about to be released
        /// </summary>
        [Category("Connection")]
        public event ConnectionOperationEventHandler BeforeReleaseConnection
        {
            add => BeforeReleaseConnectionEvent = Delegate.Combine(BeforeReleaseConnectionEvent, value) as ConnectionOperationEventHandler;
            remove => BeforeReleaseConnectionEvent = Delegate.Remove(BeforeReleaseConnectionEvent, value) as ConnectionOperationEventHandler;
        }

        /// <summary>
        /// Fires when a User-Managed connection has been released
        /// </summary>
        [Category("Connection")]
        public event ConnectionOperationEventHandler AfterReleaseConnection
        {
            add => AfterReleaseConnectionEvent = Delegate.Combine(AfterReleaseConnectionEvent, value) as ConnectionOperationEventHandler;
            remove => AfterReleaseConnectionEvent = Delegate.Remove(AfterReleaseConnectionEvent, value) as ConnectionOperationEventHandler;
        }


        /// <summary>
        /// Fires when a User-Managed transaction is about to be started
        /// </summary>
        [Category("Transaction")]
        public event TransactionOperationEventHandler BeforeBeginTransaction
        {
            add => BeforeBeginTransactionEvent = Delegate.Combine(BeforeBeginTransactionEvent, value) as TransactionOperationEventHandler;
            remove => BeforeBeginTransactionEvent = Delegate.Remove(BeforeBeginTransactionEvent, value) as TransactionOperationEventHandler;
        }

        /// <summary>
        /// Fires when a User-Managed transaction has been started
        /// </summary>
        [Category("Transaction")]
        public event TransactionOperationEventHandler AfterBeginTransaction
        {
            add => AfterBeginTransactionEvent = Delegate.Combine(AfterBeginTransactionEvent, value) as TransactionOperationEventHandler;
            remove => AfterBeginTransactionEvent = Delegate.Remove(AfterBeginTransactionEvent, value) as TransactionOperationEventHandler;
        }

        /// <summary>
        /// Fires when a User-Managed transaction is about to be commited
        /// </summary>
        [Category("Transaction")]
        public event TransactionOperationEventHandler BeforeCommitTransaction
        {
            add => BeforeCommitTransactionEvent = Delegate.Combine(BeforeCommitTransactionEvent, value) as TransactionOperationEventHandler;
            remove => BeforeCommitTransactionEvent = Delegate.Remove(BeforeCommitTransactionEvent, value) as TransactionOperationEventHandler;
        }

        /// <summary>
        /// Fires when a User-Managed transaction has been commited
        /// </summary>
        [Category("Transaction")]
        public event TransactionOperationEventHandler AfterCommitTransaction
        {
            add => AfterCommitTransactionEvent = Delegate.Combine(AfterCommitTransactionEvent, value) as TransactionOperationEventHandler;
            remove => AfterCommitTransactionEvent = Delegate.Remove(AfterCommitTransactionEvent, value) as TransactionOperationEventHandler;
        }

        /// <summary>
        /// Fires when a User-Managed transaction is about to be rolled back
        /// </summary>
        [Category("Transaction")]
        public event TransactionOperationEventHandler BeforeRollBackTransaction
        {
            add => BeforeRollBackTransactionEvent = Delegate.Combine(BeforeRollBackTransactionEvent, value) as TransactionOperationEventHandler;
            remove => BeforeRollBackTransactionEvent = Delegate.Remove(BeforeRollBackTransactionEvent, value) as TransactionOperationEventHandler;
        }

        /// <summary>
        /// Fires when a User-Managed transaction has been rolled back
        /// </summary>
        [Category("Transaction")]
        public event TransactionOperationEventHandler AfterRollBackTransaction
        {
            add => AfterRollBackTransactionEvent = Delegate.Combine(AfterRollBackTransactionEvent, value) as TransactionOperationEventHandler;
            remove => AfterRollBackTransactionEvent = Delegate.Remove(AfterRollBackTransactionEvent, value) as TransactionOperationEventHandler;
        }

        /// <summary>
        /// Fires when the service schema is about to be sought.
        /// </summary>
        [Category("Schema")]
        public event BeforeFindServiceSchemaEventHandler BeforeFindServiceSchema
        {
            add => BeforeFindServiceSchemaEvent = Delegate.Combine(BeforeFindServiceSchemaEvent, value) as BeforeFindServiceSchemaEventHandler;
            remove => BeforeFindServiceSchemaEvent = Delegate.Remove(BeforeFindServiceSchemaEvent, value) as BeforeFindServiceSchemaEventHandler;
        }

        /// <summary>
        /// Fires when the service schema has been sought.
        /// </summary>
        [Category("Schema")]
        public event ServiceSchemaOperationEventHandler AfterFindServiceSchema
        {
            add => AfterFindServiceSchemaEvent = Delegate.Combine(AfterFindServiceSchemaEvent, value) as ServiceSchemaOperationEventHandler;
            remove => AfterFindServiceSchemaEvent = Delegate.Remove(AfterFindServiceSchemaEvent, value) as ServiceSchemaOperationEventHandler;
        }

        /// <summary>
        /// Fires after a BusinessProcessor has been adto-created for a Table while processing an IDataAbstractService.UpdateData request
        /// </summary>
        [Category("Service")]
        public event BusinessProcessorAutoCreatedEventHandler AfterAutoCreateBusinessProcessor
        {
            add => AfterAutoCreateBusinessProcessorEvent = Delegate.Combine(AfterAutoCreateBusinessProcessorEvent, value) as BusinessProcessorAutoCreatedEventHandler;
            remove => AfterAutoCreateBusinessProcessorEvent = Delegate.Remove(AfterAutoCreateBusinessProcessorEvent, value) as BusinessProcessorAutoCreatedEventHandler;
        }


        /// <summary>
        /// Fires before a IDbCommand.ExecuteReader
        /// </summary>
        [Category("Schema")]
        public event BeforeExecutingGetDataReaderEventHandler BeforeExecutingGetDataReader
        {
            add => BeforeExecutingGetDataReaderEvent = Delegate.Combine(BeforeExecutingGetDataReaderEvent, value) as BeforeExecutingGetDataReaderEventHandler;
            remove => BeforeExecutingGetDataReaderEvent = Delegate.Remove(BeforeExecutingGetDataReaderEvent, value) as BeforeExecutingGetDataReaderEventHandler;
        }


        /// <summary>
        /// Fires when a Schema Table is being accessed
        /// </summary>
        [Category("Schema")]
        public event EventHandler<ValidateSchemaObjectAccessEventArgs> ValidateDataTableAccess
        {
            add => ValidateDataTableAccessEvent = Delegate.Combine(ValidateDataTableAccessEvent, value) as EventHandler<ValidateSchemaObjectAccessEventArgs>;
            remove => ValidateDataTableAccessEvent = Delegate.Remove(ValidateDataTableAccessEvent, value) as EventHandler<ValidateSchemaObjectAccessEventArgs>;
        }

        /// <summary>
        /// Fires when a Schema Command is being executed
        /// </summary>
        [Category("Schema")]
        public event EventHandler<ValidateSchemaObjectAccessEventArgs> ValidateCommandExecution
        {
            add => ValidateCommandExecutionEvent = Delegate.Combine(ValidateCommandExecutionEvent, value) as EventHandler<ValidateSchemaObjectAccessEventArgs>;
            remove => ValidateCommandExecutionEvent = Delegate.Remove(ValidateCommandExecutionEvent, value) as EventHandler<ValidateSchemaObjectAccessEventArgs>;
        }

        /// <summary>
        /// Fires when a Direct SQL is being executed
        /// </summary>
        [Category("Schema")]
        public event EventHandler<ValidateDirectSQLAccessEventArgs> ValidateDirectSQLAccess
        {
            add => ValidateDirectSQLAccessEvent = Delegate.Combine(ValidateDirectSQLAccessEvent, value) as EventHandler<ValidateDirectSQLAccessEventArgs>;
            remove => ValidateDirectSQLAccessEvent = Delegate.Remove(ValidateDirectSQLAccessEvent, value) as EventHandler<ValidateDirectSQLAccessEventArgs>;
        }

        #endregion

        #region Business processor event
        /// <summary>
        /// Fires before a <see cref="BusinessProcessor"/> is processing a <see cref="Delta"/>.
        /// </summary>
        [Category("Business Processor")]
        public event EventHandler<DeltaEventArgs> BeforeProcessDelta
        {
            add => BeforeProcessDeltaEvent = Delegate.Combine(BeforeProcessDeltaEvent, value) as EventHandler<DeltaEventArgs>;
            remove => BeforeProcessDeltaEvent = Delegate.Remove(BeforeProcessDeltaEvent, value) as EventHandler<DeltaEventArgs>;
        }

        /// <summary>
        /// Fires after a <see cref="BusinessProcessor"/> has processed a <see cref="Delta"/>.
        /// </summary>
        [Category("Business Processor")]
        public event EventHandler<DeltaEventArgs> AfterProcessDelta
        {
            add => AfterProcessDeltaEvent = Delegate.Combine(AfterProcessDeltaEvent, value) as EventHandler<DeltaEventArgs>;
            remove => AfterProcessDeltaEvent = Delegate.Remove(AfterProcessDeltaEvent, value) as EventHandler<DeltaEventArgs>;
        }

        /// <summary>
        /// Fires before a <see cref="DeltaChange"/> is processed.
        /// </summary>
        [Category("Business Processor")]
        public event EventHandler<DeltaChangeEventArgs> BeforeProcessChange
        {
            add => BeforeProcessChangeEvent = Delegate.Combine(BeforeProcessChangeEvent, value) as EventHandler<DeltaChangeEventArgs>;
            remove => BeforeProcessChangeEvent = Delegate.Remove(BeforeProcessChangeEvent, value) as EventHandler<DeltaChangeEventArgs>;
        }

        /// <summary>
        /// Fires after a <see cref="DeltaChange"/> has been processed.
        /// </summary>
        [Category("Business Processor")]
        public event EventHandler<DeltaChangeEventArgs> AfterProcessChange
        {
            add => AfterProcessChangeEvent = Delegate.Combine(AfterProcessChangeEvent, value) as EventHandler<DeltaChangeEventArgs>;
            remove => AfterProcessChangeEvent = Delegate.Remove(AfterProcessChangeEvent, value) as EventHandler<DeltaChangeEventArgs>;
        }

        /// <summary>
        /// Fires after a <see cref="IDbCommand"/> has been generated from a <see cref="IBusinessProcessorSqlProvider"/> (before the command has been executed).
        /// </summary>
        [Category("Business Processor")]
        public event SqlGenerationEventHandler AfterSqlGeneration
        {
            add => AfterSqlGenerationEvent = Delegate.Combine(AfterSqlGenerationEvent, value) as SqlGenerationEventHandler;
            remove => AfterSqlGenerationEvent = Delegate.Remove(AfterSqlGenerationEvent, value) as SqlGenerationEventHandler;
        }

        /// <summary>
        /// Fires after a <see cref="DeltaChange"/> fails to be processed properly.
        /// </summary>
        [Category("Business Processor")]
        public event EventHandler<DeltaChangeErrorEventArgs> ProcessError
        {
            add => ProcessErrorEvent = Delegate.Combine(ProcessErrorEvent, value) as EventHandler<DeltaChangeErrorEventArgs>;
            remove => ProcessErrorEvent = Delegate.Remove(ProcessErrorEvent, value) as EventHandler<DeltaChangeErrorEventArgs>;
        }

        /// <summary>
        /// Fires when unknown macro is encountered during SQL generation.
        /// </summary>
        [Category("Schema")]
        public event EventHandler<CustomSqlMacroEventArgs> UnknownSqlMacroIdentifier
        {
            add => UnknownSqlMacroIdentifierEvent = Delegate.Combine(UnknownSqlMacroIdentifierEvent, value) as EventHandler<CustomSqlMacroEventArgs>;
            remove => UnknownSqlMacroIdentifierEvent = Delegate.Remove(UnknownSqlMacroIdentifierEvent, value) as EventHandler<CustomSqlMacroEventArgs>;
        }

        void OnChangeGetOriginalRow(DeltaChange sender, OnGetOriginalRowEventEventArgs e)
        {
            // Cleared first so that every early return below reports "no original row" to the
            // caller.
            e.DataRowValues = null;
            // An inserted row has no stored original, so there is nothing to fetch.
            if (sender.Type == ChangeType.Insert)
                return;

            // The adapter reads through IDataAbstractLocalServiceAccess, which calls
            // InternalGetData with allowPrivateAccess true. Non-public tables can therefore be
            // re-read here.
            LocalDataAdapter da = new LocalDataAdapter(this);

            if (sender.Delta.Schema == null) 
				return;

			if (!(sender.Delta.Schema is SchemaDataTable table)) 
				return;

			WhereExpression where = null;
            // Builds an AND chain of equality tests over the primary key fields, using the
            // change's old values. Example: key (OrderID, LineNo) with old values 7 and 2 gives
            // OrderID = 7 AND LineNo = 2.
            foreach (SchemaField fld in table.Fields)
            {
                if (fld.InPrimaryKey)
                {
                    WhereExpression condition = new BinaryExpression(new FieldExpression(fld.Name), new ConstantExpression(sender.OldValues.get_Values(fld.Name)), BinaryOperator.Equal);
                    if (where != null)
                        where = new BinaryExpression(where, condition, BinaryOperator.And);
                    else
                        where = condition;
                }
            }

            DataTable dt = new DataTable(sender.Delta.Name);
            TableRequestInfoV5 tr = new TableRequestInfoV5();
            tr.IncludeSchema = true;
            // Two rows are enough to tell a unique match from a duplicate, and the whole table is
            // never read. Any count other than exactly 1 leaves DataRowValues null.
            tr.MaxRecords = 2;
            tr.WhereClause = where.ToXmlNode();
            da.Fill(dt, tr, true);
            if (dt.Rows.Count != 1)
            {
                return; //data missing or the key is wrong.
            }
            // Values are copied by position for sender.Count columns, so the fetched row's column
            // order must match the change's value array.
            object[] data = new object[sender.Count];
            DataRow row = dt.Rows[0];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = row[i];
            }
            e.DataRowValues = data;
        }
        #endregion
        #region Schema
        /// <summary>
        /// The schema name for <see cref="InitializeServiceSchema"/> to use. If empty, the Component Name, then the Class Name, will be used.
        /// </summary>
        [Category("Service")]
        [DefaultValue("")]
        [TypeConverter("BranoMex.DataAbstract.Designtime.ProjectSchemaNamesTypeConverter, BranoMex.DataAbstract.DesignTime, Version=" + ReleaseInfo.Version + ", Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
        public string ServiceSchemaName
        {
            get => fServiceSchemaName;
            set
            {
                // Assigning the same name keeps the loaded schema. A new name drops it, so the
                // next ServiceSchema access loads the renamed schema.
                if (value == fServiceSchemaName) return;
                fServiceSchemaName = value;
				fServiceSchema = null;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataStreamer"/> instance.
        /// </summary>
        [Category("Service")]
        public DataStreamer ServiceDataStreamer
        {
            get
            {
                // Outside design mode a missing streamer throws instead of returning null, so
                // every data call fails early and clearly.
                if (!DesignMode && fServiceDataStreamer == null)
                    throw new DAException(string.Format("DataStreamer is not assigned to the service {0}", GetType().Name));
                return fServiceDataStreamer;
            }
            set => fServiceDataStreamer = value;
        }

        /// <summary>
        /// Gets the <see cref="ServiceSchema"/> for this service.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ServiceSchema ServiceSchema
        {
            get
            {
                // While the service is sited in a designer, no schema is loaded and null is
                // returned.
                if (Site != null) return null;
                InitializeServiceSchemaAndScriptProvider(false);
                return fServiceSchema;
            }
        }

        /// <summary>
        /// Gets or sets the DASqlProcessor
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DASqlProcessor DASqlProcessor
        {
            set
            {
                fDASqlProcessor = value;
                // The processor is given a back-reference to this service whenever one is
                // assigned.
                if (fDASqlProcessor != null)
                    fDASqlProcessor.Service = this;
            }
            get => fDASqlProcessor;
        }
        #endregion
        #region Scripting

        /// <summary>
        /// Gets or sets the script provider for this service.
        /// </summary>
        [Category("Business Logic")]
        public IScriptProvider ScriptProvider
        {
            get => fScriptProvider;
            set => fScriptProvider = value;
        }

        /// <summary>
        /// Reloads the script, useful when changing in the dabuild file
        /// </summary>
        public void ReloadScript()
        {
            var schema = this.ServiceSchema;

            // A schema with server-side script but no provider is an error. Without either,
            // reloading is a no-op.
            if ((schema == null || fScriptProvider == null) && !string.IsNullOrEmpty(fServiceSchema?.BusinessRulesServer?.Script))
                throw new DAException("Service schema defines scripting business rules but no ScriptProvider attached");

            if (schema == null || fScriptProvider == null)
                return;

            fScriptContext = this.GetScriptContext();

            fScriptProvider.Context = fScriptContext;

            // The script cache is cleared before loading, so code from the previous script is not
            // kept.
            fScriptProvider.ClearScriptCache();

            if (!string.IsNullOrEmpty(fServiceSchema.BusinessRulesServer.ScriptLanguageStr) && !string.IsNullOrEmpty(fServiceSchema.BusinessRulesServer.Script))
            {
                if (!fScriptProvider.SupportsLanguage(fServiceSchema.BusinessRulesServer.ScriptLanguageStr))
                    throw new DAException("Scripting provider does not support scripting language: " + fServiceSchema.BusinessRulesServer.ScriptLanguageStr);
                else
                    fScriptProvider.LoadScript(fServiceSchema.BusinessRulesServer.Script);
            }
        }

        /// <summary>
        /// Returns the script debugger
        /// </summary>
        protected virtual IScriptDebugger GetScriptDebugger()
        {
            return null;
        }

        #endregion
        #region Service

        /// <summary>
        /// Initializes the <see cref="ServiceSchema"/> for the Service.
        /// </summary>
        public void InitializeServiceSchemaAndScriptProvider(bool ignoreCache)
        {
            // The schema and script are loaded once per activation; ignoreCache forces both to be
            // initialized again.
            if (!ignoreCache && fServiceSchema != null)
                return;

            InitializeServiceSchema();
            InitializeScriptProvider();
        }

        /// <summary>
        /// The service returns the service schema document.
        /// </summary>
        public virtual string GetSchema(string filter)
        {
            if (!fAllowSchemaAccess)
                throw new DAException("Schema access has been disabled (GetSchema)");

            return InternalGetSchema(filter, false);
        }

        /// <summary>
        /// The service returns the requested tables as a serialized data stream.
        /// </summary>
        public virtual Binary GetData(string[] tableNames, TableRequestInfo[] requestInfo)
        {
            if (!fAllowDataAccess)
                throw new DAException("Data access has been disabled (GetData)");

            Binary result = new Binary();
            // The streamer is finalized in finally, so it is reset even when reading fails. The
            // buffer is only returned on success.
            ServiceDataStreamer.InitializeStreamer(result, StreamerInitialization.Write);
            try
            {
                InternalGetData(tableNames, requestInfo, ServiceDataStreamer, false);
            }
            finally
            {
                ServiceDataStreamer.FinalizeStreamer();
            }

            return result;
        }

        /// <summary>
        /// The service updates the data in some of its tables.
        /// </summary>
        public virtual Binary UpdateData(Binary serializedDelta)
        {
            if (!fAllowDataAccess)
                throw new DAException("Data access has been disabled (UpdateData)");

            if (!fAllowUpdates)
                throw new DAException("Data updates have been disabled (UpdateData)");

            // The connection is checked before the payload is deserialized, so a missing
            // connection fails before any work is done.
            this.CheckConnection();

            NamedObjectCollection<Delta> deltas = DeserializeDeltas(serializedDelta);

            // An empty change set returns null at once, without events, transaction or
            // serialization.
            if (deltas.Count == 0) 
				return null;

			InternalUpdateData(deltas, false);

			return SerializeDeltas(deltas);
        }

        /// <summary>
        /// The service returns the schema document of selected tables only.
        /// </summary>
        public virtual string GetTableSchema(string[] tableNames)
        {
            if (!fAllowSchemaAccess)
                throw new DAException("Schema access has been disabled (GetTableSchema)");

            AdvancedXmlSerializer xmlSerializer = new AdvancedXmlSerializer();
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode root = xmlDoc.CreateElement("DataTables");

            xmlDoc.AppendChild(root);

            for (int i = 0; i < tableNames.Length; i++)
            {
                SchemaDataTable dataTable = this.ServiceSchema.DataTables[tableNames[i]];
                if (dataTable != null && !dataTable.IsPublic)
                    throw new DAException(dataTable.Name + " is not accessible");

				// Reduce is applied to a clone, so the schema shared by the service stays
				// unchanged.
				dataTable = dataTable.Clone() as SchemaDataTable;
				dataTable.Reduce();

				xmlSerializer.Serialize(dataTable, root);
			}

            return xmlDoc.InnerXml;
        }

        /// <summary>
        /// The service returns the schema document of selected commands only.
        /// </summary>
        public virtual string GetCommandSchema(string[] commandNames)
        {
            if (!fAllowSchemaAccess)
                throw new DAException("Schema access has been disabled (GetCommandSchema)");

            AdvancedXmlSerializer xmlSerializer = new AdvancedXmlSerializer();
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode root = xmlDoc.CreateElement("Commands");

            xmlDoc.AppendChild(root);

            for (int i = 0; i < commandNames.Length; i++)
            {
                SchemaCommand cmd = this.ServiceSchema.Commands[commandNames[i]];
                if (cmd != null && !cmd.IsPublic)
                    throw new DAException(cmd.Name + " is not accessible");

                // The clone keeps the shared schema command intact when Reduce is applied.
                cmd = cmd.Clone() as SchemaCommand;
                cmd.Reduce();

                xmlSerializer.Serialize(cmd, root);
            }

            return xmlDoc.InnerXml;
        }

        /// <summary>
        /// Gets additional data as serialized <see cref="Binary"/>.
        /// </summary>
        /// <param name="sql">Sql Text</param>
        /// <param name="includeSchema">Whether to include the schema of the result</param>
        /// <param name="maxRecords">Max recordcount to return</param>
        /// <returns>An <see cref="Binary"/> holding the serialized result.</returns>
        public virtual Binary SQLGetData(string sql, bool includeSchema, int maxRecords)
        {
            return SQLGetDataEx(sql, includeSchema, maxRecords, "");
		}


		/// <summary>
		/// Gets additional data as serialized <see cref="Binary"/>.
		/// </summary>
		/// <param name="sql">Sql Text</param>
		/// <param name="includeSchema">Whether to include the schema of the result</param>
		/// <param name="maxRecords">Max recordcount to return</param>
		/// <param name="dynamicWhere">A dynamic Where clause to use in the request</param>
		/// <returns>An <see cref="Binary"/> holding the serialized result.</returns>
        public virtual Binary SQLGetDataEx(string sql, bool includeSchema, int maxRecords, string dynamicWhere)
        {
            if (!fAllowDataAccess)
                throw new DAException("Data access has been disabled (SQLGetData)");

            if (!fAllowExecuteSQL)
                throw new DAException("Execution of SQL has been disabled (SQLGetData)");

            // The DynamicWhere switch is only checked when a WHERE string is actually supplied; an
            // empty one is always accepted.
            if (!fAllowDynamicWhere && !string.IsNullOrEmpty(dynamicWhere))
                throw new DAException("Dynamic Where has been disabled (SQLGetData)");

            WhereExpression where = null;
            if (!string.IsNullOrEmpty(dynamicWhere))
                where = WhereExpression.FromString(dynamicWhere);

            CheckConnection();
            InitializeServiceSchemaAndScriptProvider(false);

            // Direct SQL is validated with empty parameter arrays. A handler may substitute
            // another connection, and that connection is used from here on.
            ValidateDirectSQLAccessEventArgs validationArgs = new ValidateDirectSQLAccessEventArgs(fConnection, sql, new string[0], new object[0]);
            TriggerValidateDirectSQLAccess(validationArgs);
            fConnection = validationArgs.Connection;

            TriggerBeforeGetData(new DataAbstractServiceGetDataEventArgs(this, null, null));

            // Evaluated once. When the caller already has a transaction open, this method neither
            // commits nor rolls back.
            bool tempTransaction = !fConnection.InTransaction;

            Binary result = new Binary();
            try
            {
                if (tempTransaction)
                {
                    BeginTransaction(ref fConnection);
                }

                WhereSQLGenerator generator = new WhereSQLGenerator(fConnection);
                string dynamicWhereSQL = generator.GenerateSql(where);

                // The constants of the dynamic WHERE are bound as command parameters rather than
                // inlined into the SQL text.
                List<ConstantExpression> expressions = new List<ConstantExpression>(16);
                where?.ExtractAllConstantExpression(expressions);

                using (IDbCommand cmd = fConnection.NewCommand(sql, CommandType.Text, null, dynamicWhereSQL))
                {
                    String paramPrefix = fConnection.DataProviderInfo.ParameterNameSymbol;
                    for (int i = 0; i < expressions.Count; i++)
                    {
                        IDbDataParameter param = cmd.CreateParameter();
                        // The parameter name is rebuilt with the provider's own parameter symbol,
                        // after RemovePrefix has processed the expression's name with ':'.
                        param.ParameterName = paramPrefix + SqlParametersParser.RemovePrefix(expressions[i].ParameterName, ":");
                        param.Value = expressions[i].Value;
                        cmd.Parameters.Add(param);
                    }
                    TriggerBeforeExecutingGetDataReader(new BranoMex.DataAbstract.Schema.BeforeExecutingGetDataReaderEventArgs(cmd));
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // The streamer is initialized only once the reader is open, so a failing
                        // ExecuteReader leaves it untouched.
                        ServiceDataStreamer.InitializeStreamer(result, StreamerInitialization.Write);
                        try
                        {
                            ServiceDataStreamer.WriteDataReader(reader, BranoMex.DataAbstract.Schema.Schema.DeriveDataReaderSchema( reader, "SQLResult"), maxRecords, includeSchema);
                        }
                        finally
                        {
                            ServiceDataStreamer.FinalizeStreamer();
                        }
                        // AfterGetData fires while the reader is still open and before the
                        // temporary transaction is committed.
                        TriggerAfterGetData(new DataAbstractServiceGetDataEventArgs(this, null, null));
                    }
                }

                if (tempTransaction)
                {
                    CommitTransaction(fConnection);
                }
            }
            catch (Exception)
            {
                // Errors from the rollback are swallowed so that the caller sees the exception
                // that aborted the read.
                try
                {
                    if (tempTransaction)
                    {
                        RollbackTransaction(fConnection);
                    }
                }
                catch (Exception) { }
                throw;
            }

            return result;
        }

        /// <summary>
        /// Executes the specified non-query via direct sql.
        /// </summary>
        /// <param name="sql">Sql Text</param>
        /// <returns>The amount of rows affected.</returns>
        public virtual int SQLExecuteCommand(string sql)
        {
            return SQLExecuteCommandEx(sql, "");
		}


		/// <summary>
		/// Executes the specified non-query via direct sql.
		/// </summary>
		/// <param name="sql">Sql Text</param>
		/// <param name="dynamicWhere">A dynamic Where clause.</param>
		/// <returns>The amount of rows affected.</returns>
        public virtual int SQLExecuteCommandEx(string sql, string dynamicWhere)
        {
            if (!fAllowDataAccess)
                throw new DAException("Data access has been disabled (SQLExecuteCommand)");

            if (!fAllowExecuteSQL)
                throw new DAException("Execution of SQL has been disabled (SQLExecuteCommand)");

            if (!fAllowDynamicWhere && !string.IsNullOrEmpty(dynamicWhere))
                throw new DAException("Dynamic Where has been disabled (SQLExecuteCommand)");

            CheckConnection();
            InitializeServiceSchemaAndScriptProvider(false);

            ValidateDirectSQLAccessEventArgs validationArgs = new ValidateDirectSQLAccessEventArgs(fConnection, sql, new string[0], new object[0]);
            TriggerValidateDirectSQLAccess(validationArgs);
            fConnection = validationArgs.Connection;

            string dynamicWhereSQL = BranoMex.DataAbstract.Expressions.WhereExpression.FromStringToSql(dynamicWhere);

            IDbCommand cmd = fConnection.NewCommand(sql, CommandType.Text, null, dynamicWhereSQL);
            // Direct SQL reports the fixed command name "SQLExecuteCommand" to the handlers. The
            // event fires before any transaction is opened.
            var args = new DataAbstractServiceExecuteCommandEventArgs(this, cmd, "SQLExecuteCommand", null);
            TriggerBeforeExecuteCommand(args);

            bool tempTransaction = !fConnection.InTransaction;
            int res;
            try
            {
                if (tempTransaction)
                {
                    BeginTransaction(ref fConnection);
                }

                // The flag is read back from the connection after the begin step. A
                // BeginTransaction vetoed by a handler therefore leads to the plain
                // ExecuteNonQuery branch without any commit.
                tempTransaction = fConnection.InTransaction;

                if (tempTransaction)
                {
                    cmd.Transaction = fConnection.CurrentTransaction;
                    res = cmd.ExecuteNonQuery();
                    CommitTransaction(fConnection);
                }
                else
                {
                    res = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // Rollback failures are swallowed so that the original exception propagates.
                try
                {
                    if (tempTransaction)
                    {
                        RollbackTransaction(fConnection);
                    }
                }
                catch (Exception) { }
                throw;
            }

            // AfterExecuteCommand is raised only on success; a failed execution rethrows without
            // it.
            args.AffectedRows = res;
            TriggerAfterExecuteCommand(args);

            return res;
        }


        /// <summary>
        /// The service returns the scripts in its schema document of selected tables only.
        /// </summary>
        [Obsolete("This method is obsolete. Please retrieve Schema instead using the GetSchema(String) method")]
        public virtual string GetDatasetScripts(string tableNames)
        {
            // The name list is comma separated, and empty items are dropped. Example:
            // "Orders,,Customers" gives two names. A null list gives an empty Scripts element.
            var arr = tableNames?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var sb = new StringBuilder(1024);

            sb.AppendLine("<Scripts>");

            for (int i = 0; arr != null && i < arr.Length; i++)
            {
                string sTableName = arr[i];

                SchemaDataTable st = this.ServiceSchema.FindDataset(sTableName);
                // Unknown tables and tables without a client script add nothing to the output.
                if (st?.BusinessRulesClient != null && !string.IsNullOrEmpty(st.BusinessRulesClient.Script))
                    sb.AppendFormat("<{0} Language=\"{1}\"><![CDATA[{2}]]></{0}>\r\n", st.Name, st.BusinessRulesClient.ScriptLanguageStr, st.BusinessRulesClient.Script);
            }

            sb.Append("</Scripts>");
            return sb.ToString();
        }


        /// <summary>
        /// Executes the specified non-query with an array of param
        /// </summary>
        /// <param name="commandName">The name of the schema command</param>
        /// <param name="parameters">An array of <see cref="DataParameter"/></param>
        /// <returns>The amount of rows affected.</returns>
        public virtual int ExecuteCommand(string commandName, DataParameter[] parameters)
        {
            return this.ExecuteCommandEx(commandName, parameters, out _);
        }

        /// <summary>
        /// Executes the specified non-query with an array of param
        /// </summary>
        /// <param name="commandName">The name of the schema command</param>
        /// <param name="inputParameters">An array of input <see cref="DataParameter"/></param>
        /// <param name="outputParameters">An array of output <see cref="DataParameter"/></param>
        /// <returns>The amount of rows affected. Output parameters values must be used</returns>
        public virtual int ExecuteCommandEx(string commandName, DataParameter[] inputParameters, out DataParameter[] outputParameters)
        {
            return this.InternalExecuteCommand(commandName, inputParameters, out outputParameters, false);
        }

        /// <summary>
        /// Registers this client for change notification for any record in the specified table.
        /// </summary>
        public virtual void RegisterForDataChangeNotification(string tableName)
        {
        }

        /// <summary>
        /// Unregisters this client for change notification for any record in the specified table.
        /// </summary>
        public virtual void UnregisterForDataChangeNotification(string tableName)
        {
        }
        #endregion

        #endregion
        #region Protected instance methods
        #region Connection and transaction

        /// <summary>
        /// Checks whether a connection has been acquired and throws an exception if not.
        /// </summary>
        protected virtual void CheckConnection()
        {
            if (this.fConnection == null)
                throw new DAException("No connection was acquired by " + GetType().Name);
        }

        /// <summary>
        /// Acquires a pooled data connection with the requested properties.
        /// <para>By default, this method acquires its connection from <see cref="Engine.ConnectionManager"/> only if <see cref="AcquireConnection"/> is true.
        /// Override this method to provide your own connection.</para>
        /// </summary>
        protected virtual IAbstractConnection GetConnection()
        {
            // Returns null unless AcquireConnection is set. Methods calling CheckConnection then
            // fail unless Connection is assigned or this method is overridden.
            if (!fAcquireConnection) return null;
            string connectionName = this.ConnectionName;
            if (this.BeforeAcquireConnectionEvent != null)
            {
                BeforeAcquireConnectionEventArgs args = new BeforeAcquireConnectionEventArgs(null, connectionName);
                TriggerBeforeAcquireConnection(args);
                // The name changes only when a handler altered it beyond letter case.
                if (!string.Equals(connectionName, args.ConnectionName, StringComparison.OrdinalIgnoreCase))
                    connectionName = args.ConnectionName;
            }

			IAbstractConnection conn = Engine.ConnectionManager.AcquireConnection(connectionName, true);

            // Only a connection still carrying the default of 30 gets this service's
            // ConnectionTimeout. A connection that came from the pool with any other timeout keeps
            // it. Example: the pool hands out 30 and ConnectionTimeout is 60, so the result is 60.
            // The pool hands out 45, so it stays 45 whatever ConnectionTimeout says.
            if (conn.CommandTimeout == DEFAULT_CONNECTION_TIMEOUT)
                conn.CommandTimeout = this.ConnectionTimeout;

            TriggerAfterAcquireConnection(new ConnectionOperationEventArgs(conn, ConnectionStatus.AfterAcquire));
            {
                // The macro callback can only be attached to BaseConnection instances; other
                // connections never call back for custom macros.
                if (conn is BaseConnection _baseConn)
                {
                    _baseConn.CustomMacroHandler = new CustomMacroCallback(CustomMacroHandler);
                }
            }
            return conn;
        }

        /// <summary>
        /// Releases and potentially pools a connection.
        /// <para>By default, this method releases its connection to <see cref="Engine.ConnectionManager"/> only if <see cref="AcquireConnection"/> is true.
        /// Override this method to provide your own behavior.</para>
        /// </summary>
        protected virtual void ReleaseConnection(IAbstractConnection connection)
        {
            InternalReleaseConnection(connection, true);
        }

		/// <summary>
		/// Drops a connection instead of pooling it
		/// </summary>
        protected virtual void DropConnection(IAbstractConnection connection)
        {
			InternalReleaseConnection(connection, false);
		}

		private void InternalReleaseConnection(IAbstractConnection connection, bool keepInPool)
		{
			// When this service does not manage its own connection, release does nothing, so a
			// connection assigned from outside is never handed to the pool here.
			if (!this.fAcquireConnection)
				return;
			if (connection == null)
				return;

			if (connection is BaseConnection _baseConn)
			{
				// The callback is detached before the connection goes back to the pool, so a
				// pooled connection does not call into this service instance.
				_baseConn.CustomMacroHandler = null;
			}

			TriggerBeforeReleaseConnection(new ConnectionOperationEventArgs(connection, ConnectionStatus.BeforeRelease));
			Engine.ConnectionManager.ReleaseConnection(connection, keepInPool);
			TriggerAfterReleaseConnection(new ConnectionOperationEventArgs(connection, ConnectionStatus.AfterRelease));
		}

		/// <summary>
		/// Begins a transaction.
		/// </summary>
		protected virtual int BeginTransaction(ref IAbstractConnection connection)
        {
            TransactionOperationEventArgs e = new TransactionOperationEventArgs(connection, null, TransactionStatus.BeforeBegin);
            TriggerBeforeBeginTransaction(e);

            int level = 0;
            // A BeforeBeginTransaction handler can clear CanContinue to veto the transaction. Then
            // no transaction is opened, AfterBeginTransaction does not fire and the returned level
            // stays 0. The script CreateTransaction hook below still runs.
            if (e.CanContinue)
			{
				// If BeginTransaction fails on this connection, the connection is dropped rather
				// than pooled, a fresh one is acquired, and the begin is tried once more. A second
				// failure propagates. Because the parameter is passed by ref, the caller's field
				// (usually fConnection) ends up holding the replacement connection.
				try
				{
					level = connection.BeginTransaction();
				}
				catch (Exception)
				{
					DropConnection(connection);
					connection = GetConnection();

					level = connection.BeginTransaction();
				}
                TriggerAfterBeginTransaction(new TransactionOperationEventArgs(connection, connection.CurrentTransaction, TransactionStatus.AfterBegin));
            }

            if (ScriptProvider?.HasCreateTransaction == true)
                ScriptProvider.CreateTransaction();
            return level;
        }

        /// <summary>
        /// Commits a transaction.
        /// </summary>
        protected virtual void CommitTransaction(IAbstractConnection connection)
        {
            // Commit is a no-op when the connection has no open transaction, so callers may call
            // it after a vetoed begin.
            if (!connection.InTransaction) 
				return;

			System.Data.IDbTransaction transaction = connection.CurrentTransaction;
            TransactionOperationEventArgs e = new TransactionOperationEventArgs(connection, transaction, TransactionStatus.BeforeCommit);
            TriggerBeforeCommitTransaction(e);

            // A handler clearing CanContinue skips the actual commit, but AfterCommitTransaction
            // still fires with the same transaction object.
            if (e.CanContinue)
            {
                connection.CommitTransaction();
            }
            TriggerAfterCommitTransaction(new TransactionOperationEventArgs(connection, transaction, TransactionStatus.AfterCommit));
        }

        /// <summary>
        /// Rolls back a transaction.
        /// </summary>
        protected virtual void RollbackTransaction(IAbstractConnection connection)
        {
            // Rollback is a no-op without an open transaction, which keeps the error paths free of
            // extra state checks.
            if (!connection.InTransaction) 
				return;

			System.Data.IDbTransaction transaction = connection.CurrentTransaction;
            TransactionOperationEventArgs e = new TransactionOperationEventArgs(connection, transaction, TransactionStatus.BeforeRollBack);
            TriggerBeforeRollBackTransaction(e);

            // As with commit, a veto skips only the rollback itself; AfterRollBackTransaction is
            // still raised.
            if (e.CanContinue)
            {
                connection.RollbackTransaction();
            }
            TriggerAfterRollBackTransaction(new TransactionOperationEventArgs(connection, transaction, TransactionStatus.AfterRollBack));
        }
        #endregion

        #region Schema and scripts

		/// <summary>
		/// Initialize the service schema from an external default schema XML document (accessed via <see cref="ServiceSchemaName"/>). Override to provide your custom schema.
		/// </summary>
		protected virtual void InitializeServiceSchema()
        {
            string schemaName = GetSchemaName();
            BeforeFindServiceSchemaEventArgs args = new BeforeFindServiceSchemaEventArgs(schemaName);
            this.TriggerBeforeFindServiceSchema(args);
            // A handler may supply a ready schema object, and then the name is not used for a
            // lookup. Otherwise the handler may only rename what is looked up. If fServiceSchema
            // is already set and no handler supplies one, the existing object is kept and the
            // cache is not consulted.
            if (args.ServiceSchema != null)
				fServiceSchema = args.ServiceSchema;
			else
				schemaName = args.ServiceSchemaName;

			if (fServiceSchema == null)
			{
				fServiceSchema = SchemaAccess.RetrieveCachedSchema(schemaName);

				// A name that is not in the schema cache is fatal; there is no fallback schema.
				if (fServiceSchema == null)
					throw new DAException("Cannot find schema {0}", schemaName);
			}

            this.TriggerAfterFindServiceSchema(new ServiceSchemaOperationEventArgs(schemaName, fServiceSchema));
        }

        /// <summary>
        /// Returns the schema name: <see cref="ServiceSchemaName"/> if set, otherwise the class name without the "_Impl" suffix.
        /// </summary>
        private string GetSchemaName()
        {
            if (!string.IsNullOrEmpty(this.ServiceSchemaName))
                return this.ServiceSchemaName;

            string name = GetType().Name;
            if (name.EndsWith("_Impl", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - 5);

            return name;
        }

        /// <summary>
        /// Registers all business processors defined in the design env that belong to this service. Override to provide the list yourself.
        /// </summary>
        protected void RegisterAllBusinessProcessors()
        {
            // The table is cleared first so that repeated registration does not leave processors
            // from an earlier scan.
            this.UnregisterAllBusinessProcessors();

			foreach (object component in ComponentsUtils.GetComponents(this, new Type[] { typeof(BusinessProcessor) }, typeof(DataAbstractService)))
			{
                if (component is BusinessProcessor businessProcessor)
                {
                    this.RegisterBusinessProcessor(businessProcessor);
                }
            }

            // Set after the scan so that later activations skip rescanning the designer
            // components.
            fBusinessProcessorsRegistered = true;
        }

        /// <summary>
        /// Unregisters all registered business processors.
        /// </summary>
        protected void UnregisterAllBusinessProcessors()
        {
            fBusinessProcessorsRegistered = false;
            fBusinessProcessors.Clear();
        }

        /// <summary>
        /// Gets a business processor registered for the specified table using its ReferencedTableName property.
        /// </summary>
        /// <param name="tableName">The table name.</param>
        /// <param name="createIfNeeded">If no processor was found, create a new one.</param>
        /// <returns>The matching <see cref="BusinessProcessor"/> instance.</returns>
        protected BusinessProcessor GetBusinessProcessor(string tableName, bool createIfNeeded)
        {
            if (fBusinessProcessors.TryGetValue(tableName, out var processor))
                return processor;

            if (!createIfNeeded)
                return null;

            // The auto-created processor is announced before registration. Handlers can therefore
            // set its AutoGenerate flags before RegisterBusinessProcessor copies the table's
            // command names.
            processor = new BusinessProcessor();
            processor.ReferencedDataTable = tableName;
            TriggerAfterAutoCreateBusinessProcessor(new BusinessProcessorAutoCreatedEventArgs(processor));
            RegisterBusinessProcessor(processor);

            return processor;
        }

        /// <summary>
        /// Returns a custom macro value.
        /// Handles %SESSION_(session variable)%
        /// </summary>
        protected bool CustomMacroHandler(string name, string originalName, ref string value)
        {
            // With custom macros disabled, every macro reaching this handler throws, SESSION_
            // macros included.
            if (!fAllowCustomSqlMacros)
				throw new DAException("Evaluation of custom SQL macros has been disabled (AllowCustomSqlMacros)");

            if (originalName.StartsWith("SESSION_", StringComparison.OrdinalIgnoreCase))
            {
                // "SESSION_" is 8 characters. A bare prefix names no variable and stays
                // unresolved. Example: SESSION_UserID reads the session variable UserID.
                if (originalName.Length <= 8)
                    return false;

                var sessionVariable = originalName.Substring(8);
                var obj = base.Session[sessionVariable];
                // A session variable that is missing or null leaves the macro unresolved.
                if (obj == null) return false;

                value = obj.ToString();
                return true;
            }

            // The .NET event is asked first and the script second. A non-null script value
            // overrides whatever the event set.
            bool result = false;
            EventHandler<CustomSqlMacroEventArgs> handler = UnknownSqlMacroIdentifierEvent;
            if (handler != null)
            {
                CustomSqlMacroEventArgs e = new CustomSqlMacroEventArgs(originalName);
                handler(this, e);
                if(e.Processed)
                {
                    value = e.Value;
                    result = true;
                }
            }
            if (fScriptProvider?.HasUnknownSqlMacroIdentifier == true)
            {
                String tempVal = null;
                fScriptProvider.UnknownSqlMacroIdentifier(originalName, ref tempVal);
                if (tempVal != null)
                {
                    value = tempVal;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Setup the DASqlProcessor
        /// </summary>
        protected void SetupDASqlProcessor()
        {
            // A processor assigned earlier is kept. Otherwise the first one found among the
            // designer components is used, and failing that a default instance is created.
            if (this.DASqlProcessor != null)
                return;

            IList<object> components = ComponentsUtils.GetComponents(this, new Type[] { typeof(DASqlProcessor) }, typeof(DataAbstractService));

            if (components.Count > 0)
                this.DASqlProcessor = components[0] as DASqlProcessor;

            if (this.DASqlProcessor == null)
                this.DASqlProcessor = new DASqlProcessor();
        }

        /// <summary>
        /// Initializes the <see cref="IScriptProvider"/>. Every service schema that has server-side script must be run by a provider.
        /// </summary>
        protected virtual void InitializeScriptProvider()
        {
            // Having no provider is accepted only when the schema has no server-side script.
            // fServiceSchema is non-null here because InitializeServiceSchema throws otherwise.
            if (fScriptProvider == null)
            {
                if (!string.IsNullOrEmpty(fServiceSchema.BusinessRulesServer.Script))
                    throw new DAException("Service schema defines scripting business rules but no ScriptProvider is attached");
                return;
            }

            fScriptProvider.ClearScriptCache();

            fScriptContext = this.GetScriptContext();

            fScriptProvider.Context = fScriptContext;

            // Both a language and a script must be present. An unsupported language throws instead
            // of being ignored.
            if (!string.IsNullOrEmpty(fServiceSchema.BusinessRulesServer.ScriptLanguageStr) && !string.IsNullOrEmpty(fServiceSchema.BusinessRulesServer.Script))
            {
                if (!fScriptProvider.SupportsLanguage(fServiceSchema.BusinessRulesServer.ScriptLanguageStr))
                    throw new DAException("Scripting provider does not support scripting language " + fServiceSchema.BusinessRulesServer.ScriptLanguageStr);
                else
                    fScriptProvider.LoadScript(fServiceSchema.BusinessRulesServer.Script);
            }

            // The debugger attaches after the script is loaded, and InternalDeactivate detaches
            // it.
            fScriptDebugger = this.GetScriptDebugger();

            fScriptDebugger?.Register(fScriptProvider);
        }

        /// <summary>
        /// Returns the <see cref="IServerScriptContext"/>.
        /// </summary>
        protected virtual IServerScriptContext GetScriptContext()
        {
            var session = GetSession();

            // One context is created per service instance and reused afterwards, re-pointed at the
            // current session on each call.
            if (fScriptContext == null)
            {
                return new ScriptContext(this, session);
            }
            else
            {
                if (fScriptContext is ScriptContext ctx)
                    ctx.ChangeSession(session);

                return fScriptContext;
            }
        }

        /// <summary>
        /// Builds the <see cref="DataParameter"/> array of a <see cref="SimpleRequestInfo"/>.
        /// </summary>
        protected static DataParameter[] BuildParameters(SimpleRequestInfo aReq)
        {
            // A request without parameters gives an empty array. Each value is converted to the
            // declared DataType.
            DataParameter[] result = new DataParameter[aReq.Parameters?.Length ?? 0];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = new DataParameter();
                result[i].Name = aReq.Parameters[i].Name;
                result[i].Value = SimpleTypeConverter.ConvertType(aReq.Parameters[i].Value, aReq.Parameters[i].DataType);
            }

            return result;
        }

        #endregion

        #region Internal event triggering

        /// <summary>
        /// Trigger the <see cref="BeforeFindServiceSchemaEvent"/> event.
        /// </summary>
        /// <param name="e">A <see cref="BeforeFindServiceSchemaEventArgs"/> object.</param>
        protected void TriggerBeforeFindServiceSchema(BeforeFindServiceSchemaEventArgs e)
        {
            BeforeFindServiceSchemaEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="AfterFindServiceSchemaEvent"/> event.
        /// </summary>
        /// <param name="e">A <see cref="ServiceSchemaOperationEventArgs"/> object.</param>
        protected void TriggerAfterFindServiceSchema(ServiceSchemaOperationEventArgs e)
        {
            AfterFindServiceSchemaEvent?.Invoke(this, e);
        }

       /// <summary>
        /// Triggers the <see cref="BeforeExecuteCommand"/> event and the BeforeExecuteCommand script handler.
        /// </summary>
        /// <param name="e">A <see cref="ExecuteCommandArgs"/> object.</param>
        protected void TriggerBeforeExecuteCommand(ExecuteCommandArgs e)
        {
            // Handlers get a snapshot of the command's parameters. Values changed in that array
            // are not copied back to the command.
            List<DataParameter> paramList = new List<DataParameter>();
            IDataParameterCollection parameters = e.Command.Parameters;
            if (parameters != null)
            {
                IEnumerator enumerator = parameters.GetEnumerator();
                if (enumerator != null)
                {
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            IDataParameter parameter = (IDataParameter)enumerator.Current;
                            paramList.Add(new DataParameter(parameter.ParameterName, parameter.Value));
                        }
                    }
                    finally
                    {
                        if (enumerator is IDisposable disposable)
                            disposable.Dispose();
                    }
                }
            }

            TriggerBeforeExecuteCommand(new DataAbstractServiceExecuteCommandEventArgs(this, e.Command, e.CommandName, paramList.ToArray()));

        }

        void IDataAbstractServiceEvents.TriggerBeforeExecuteCommand(ExecuteCommandArgs e)
        {
            this.TriggerBeforeExecuteCommand(e);
        }

        /// <summary>
        /// Triggers the <see cref="BeforeExecuteCommandEvent"/> event and the BeforeExecuteCommand script handler.
        /// </summary>
        /// <param name="e">A <see cref="DataAbstractServiceExecuteCommandEventArgs"/> object.</param>
        protected void TriggerBeforeExecuteCommand(DataAbstractServiceExecuteCommandEventArgs e)
        {
            // The script handler runs before the .NET event handlers.
            if (ScriptProvider?.HasBeforeExecuteCommand == true)
            {
                ScriptProvider.BeforeExecuteCommand(e.Command.CommandText, e.CommandName, e.ParameterArray);
            }

            BeforeExecuteCommandEvent?.Invoke(this, e);

        }

        /// <summary>
        ///  Triggers the <see cref="AfterExecuteCommand"/> event and the AfterExecuteCommand script handler.
        /// </summary>
        /// <param name="e">A <see cref="DataAbstractServiceExecuteCommandEventArgs"/> object.</param>
        protected void TriggerAfterExecuteCommand(ExecuteCommandArgs e)
        {
            List<DataParameter> paramList = new List<DataParameter>();
            IDataParameterCollection parameters = e.Command.Parameters;
            if (parameters != null)
            {
                IEnumerator enumerator = parameters.GetEnumerator();
                if (enumerator != null)
                {
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            IDataParameter parameter = (IDataParameter)enumerator.Current;
                            paramList.Add(new DataParameter(parameter.ParameterName, parameter.Value));
                        }
                    }
                    finally
                    {
                        if (enumerator is IDisposable disposable)
                            disposable.Dispose();
                    }
                }
            }

            TriggerAfterExecuteCommand(new DataAbstractServiceExecuteCommandEventArgs(this, e.Command, e.CommandName, paramList.ToArray()));
        }

        void IDataAbstractServiceEvents.TriggerAfterExecuteCommand(ExecuteCommandArgs e)
        {
            this.TriggerAfterExecuteCommand(e);
        }

        /// <summary>
        ///  Triggers the <see cref="AfterExecuteCommand"/> event and the AfterExecuteCommand script handler.
        /// </summary>
        /// <param name="e">A <see cref="DataAbstractServiceExecuteCommandEventArgs"/> object.</param>
        protected void TriggerAfterExecuteCommand(DataAbstractServiceExecuteCommandEventArgs e)
        {
            if (ScriptProvider?.HasAfterExecuteCommand == true)
            {
                ScriptProvider.AfterExecuteCommand(e.Command.CommandText, e.CommandName, e.ParameterArray, e.AffectedRows);
            }

            AfterExecuteCommandEvent?.Invoke(this, e);

        }

        /// <summary>
        /// Triggers the <see cref="BeforeGetSchemaEvent"/> event.
        /// </summary>
        /// <param name="e">A <see cref="DataAbstractServiceGetSchemaEventArgs"/> object.</param>
        protected void TriggerBeforeGetSchema(DataAbstractServiceGetSchemaEventArgs e)
        {
            BeforeGetSchemaEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="AfterGetSchemaEvent"/> event.
        /// </summary>
        /// <param name="e">A <see cref="DataAbstractServiceAfterGetSchemaEventArgs"/> object.</param>
        protected void TriggerAfterGetSchema(DataAbstractServiceAfterGetSchemaEventArgs e)
        {
            AfterGetSchemaEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="BeforeGetDataEvent"/> event and the BeforeGetData script handler.
        /// </summary>
        /// <param name="e">A <see cref="DataAbstractServiceGetDataEventArgs"/> object.</param>
        protected void TriggerBeforeGetData(DataAbstractServiceGetDataEventArgs e)
        {
            if (ScriptProvider?.HasBeforeGetData == true)
            {
                ScriptProvider.BeforeGetData(e.TableNameArray, e.TableRequestInfoArray);
            }

            BeforeGetDataEvent?.Invoke(this, e);
        }

        /// <summary>
        ///  Triggers the <see cref="AfterGetDataEvent"/> event and the AfterGetData script handler.
        /// </summary>
        /// <param name="e">A <see cref="DataAbstractServiceGetDataEventArgs"/> object.</param>
        protected void TriggerAfterGetData(DataAbstractServiceGetDataEventArgs e)
        {
            if (ScriptProvider?.HasAfterGetData == true)
            {
                ScriptProvider.AfterGetData(e.TableNameArray, e.TableRequestInfoArray);
            }

            AfterGetDataEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="BeforeGetTableDataEvent"/> event and the business processor's BeforeGetTableData handler.
        /// </summary>
        /// <param name="e">A <see cref="BeforeGetTableDataEventArgs"/> object.</param>
        protected void TriggerBeforeGetTableData(BeforeGetTableDataEventArgs e)
        {
            // Handlers see the business processor as sender, which may be null. The processor's
            // own handler runs after them.
            BeforeGetTableDataEvent?.Invoke(e.BusinessProcessor, e);
            e.BusinessProcessor?.TriggerBeforeGetTableData(e);
        }

        /// <summary>
        /// Triggers the <see cref="BeforeUpdateDataEvent"/> event.
        /// </summary>
        /// <param name="e">A <see cref="DataAbstractServiceUpdateDataEventArgs"/> object.</param>
        protected void TriggerBeforeUpdateData(DataAbstractServiceUpdateDataEventArgs e)
        {
            BeforeUpdateDataEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="AfterUpdateDataEvent"/> event.
        /// </summary>
        /// <param name="e">A <see cref="DataAbstractServiceUpdateDataEventArgs"/> object.</param>
        protected void TriggerAfterUpdateData(DataAbstractServiceUpdateDataEventArgs e)
        {
            AfterUpdateDataEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="UpdateDataErrorEvent"/> event.
        /// </summary>
        /// <param name="e">A <see cref="DataAbstractServiceUpdateDataEventArgs"/> object.</param>
        protected void TriggerUpdateDataError(DataAbstractServiceUpdateDataEventArgs e)
        {
            UpdateDataErrorEvent?.Invoke(this, e);
        }


        /// <summary>
        /// Triggers the <see cref="BeforeAcquireConnection"/> event.
        /// </summary>
        /// <param name="e">A <see cref="BeforeAcquireConnectionEventArgs"/> object.</param>
        protected void TriggerBeforeAcquireConnection(BeforeAcquireConnectionEventArgs e)
        {
            BeforeAcquireConnectionEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="AfterAcquireConnection"/> event.
        /// </summary>
        /// <param name="e">A <see cref="ConnectionOperationEventArgs"/> object.</param>
        protected void TriggerAfterAcquireConnection(ConnectionOperationEventArgs e)
        {
            AfterAcquireConnectionEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="BeforeReleaseConnection"/> event.
        /// </summary>
        /// <param name="e">A <see cref="ConnectionOperationEventArgs"/> object.</param>
        protected void TriggerBeforeReleaseConnection(ConnectionOperationEventArgs e)
        {
            BeforeReleaseConnectionEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="AfterReleaseConnection"/> event.
        /// </summary>
        /// <param name="e">A <see cref="ConnectionOperationEventArgs"/> object.</param>
        protected void TriggerAfterReleaseConnection(ConnectionOperationEventArgs e)
        {
            AfterReleaseConnectionEvent?.Invoke(this, e);
        }


        /// <summary>
        /// Triggers the <see cref="BeforeBeginTransaction"/> event.
        /// </summary>
        /// <param name="e">A <see cref="TransactionOperationEventArgs"/> object.</param>
        protected void TriggerBeforeBeginTransaction(TransactionOperationEventArgs e)
        {
            BeforeBeginTransactionEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="AfterBeginTransaction"/> event.
        /// </summary>
        /// <param name="e">A <see cref="TransactionOperationEventArgs"/> object.</param>
        protected void TriggerAfterBeginTransaction(TransactionOperationEventArgs e)
        {
            AfterBeginTransactionEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="BeforeCommitTransaction"/> event and the BeforeCommit script handler.
        /// </summary>
        /// <param name="e">A <see cref="TransactionOperationEventArgs"/> object.</param>
        protected void TriggerBeforeCommitTransaction(TransactionOperationEventArgs e)
        {
            if (ScriptProvider?.HasBeforeCommit == true)
            {
                ScriptProvider.BeforeCommit();
            }
            BeforeCommitTransactionEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="AfterCommitTransaction"/> event and the AfterCommit script handler.
        /// </summary>
        /// <param name="e">A <see cref="TransactionOperationEventArgs"/> object.</param>
        protected void TriggerAfterCommitTransaction(TransactionOperationEventArgs e)
        {
            if (ScriptProvider?.HasAfterCommit == true)
            {
                ScriptProvider.AfterCommit();
            }
            AfterCommitTransactionEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="BeforeRollBackTransaction"/> event and the BeforeRollback script handler.
        /// </summary>
        /// <param name="e">A <see cref="TransactionOperationEventArgs"/> object.</param>
        protected void TriggerBeforeRollBackTransaction(TransactionOperationEventArgs e)
        {
            if (ScriptProvider?.HasBeforeRollback == true)
            {
                ScriptProvider.BeforeRollback();
            }
            BeforeRollBackTransactionEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="AfterRollBackTransaction"/> event and the AfterRollback script handler.
        /// </summary>
        /// <param name="e">A <see cref="TransactionOperationEventArgs"/> object.</param>
        protected void TriggerAfterRollBackTransaction(TransactionOperationEventArgs e)
        {
            if (ScriptProvider?.HasAfterRollback == true)
            {
                ScriptProvider.AfterRollback();
            }
            AfterRollBackTransactionEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="AfterAutoCreateBusinessProcessorEvent"/> event.
        /// </summary>
        /// <param name="e">A <see cref="BusinessProcessorAutoCreatedEventArgs"/> object.</param>
        protected void TriggerAfterAutoCreateBusinessProcessor(BusinessProcessorAutoCreatedEventArgs e)
        {
            this.AfterAutoCreateBusinessProcessorEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers the <see cref="BeforeExecutingGetDataReaderEvent"/> event.
        /// </summary>
        /// <param name="e">A <see cref="BranoMex.DataAbstract.Schema.BeforeExecutingGetDataReaderEventArgs"/> object.</param>
        protected void TriggerBeforeExecutingGetDataReader(BranoMex.DataAbstract.Schema.BeforeExecutingGetDataReaderEventArgs e)
        {
            // The schema is passed as sender; reading ServiceSchema loads it if it has not been
            // loaded yet.
            BeforeExecutingGetDataReaderEvent?.Invoke(ServiceSchema, e);
        }

        /// <summary>
        /// Triggers the <see cref="ValidateDataTableAccessEvent"/> event and calls the script <see cref="IScriptProvider.ValidateDataTableAccess(string, string[], object[], ref bool)"/> handler.
        /// </summary>
        /// <param name="e">A <see cref="ValidateSchemaObjectAccessEventArgs"/> object.</param>
        protected void TriggerValidateDataTableAccess(ValidateSchemaObjectAccessEventArgs e)
        {
            // Event handlers decide first. The script receives their verdict and may overturn it.
            // A final denial throws.
            ValidateDataTableAccessEvent?.Invoke(this, e);

            if (ScriptProvider?.HasValidateDataTableAccess == true)
            {
                bool allowed = e.Allowed;
                ScriptProvider.ValidateDataTableAccess(e.ObjectName, e.ParameterNames, e.ParameterValues, ref allowed);
                e.Allowed = allowed;
            }

            if (!e.Allowed)
                throw new DAException("Cannot access Schema Table: " + e.ObjectName);
        }

        void IDataAbstractServiceEvents.TriggerValidateDataTableAccess(ValidateSchemaObjectAccessEventArgs e)
        {
            this.TriggerValidateDataTableAccess(e);
        }


        /// <summary>
        /// Triggers the <see cref="ValidateCommandExecutionEvent"/> event and calls the script <see cref="IScriptProvider.ValidateCommandAccess(string, string[], object[], ref bool)"/> handler.
        /// </summary>
        /// <param name="e">A <see cref="ValidateSchemaObjectAccessEventArgs"/> object.</param>
        protected void TriggerValidateCommandExecution(ValidateSchemaObjectAccessEventArgs e)
        {
            // The same order applies as for tables: event first, then script, then throw on
            // denial.
            ValidateCommandExecutionEvent?.Invoke(this, e);

            if (ScriptProvider?.HasValidateCommandAccess == true)
            {
                bool allowed = e.Allowed;
                ScriptProvider.ValidateCommandAccess(e.ObjectName, e.ParameterNames, e.ParameterValues, ref allowed);
                e.Allowed = allowed;
            }

            if (!e.Allowed)
                throw new DAException("Cannot access Schema Command: " + e.ObjectName);
        }



        /// <summary>
        /// Triggers the <see cref="ValidateDirectSQLAccess"/> event and calls the script <see cref="IScriptProvider.ValidateDirectSQLAccess(string, string[], object[], ref bool)"/> handler.
        /// </summary>
        /// <param name="e">A <see cref="ValidateDirectSQLAccessEventArgs"/> object.</param>
        protected void TriggerValidateDirectSQLAccess(ValidateDirectSQLAccessEventArgs e)
        {
            ValidateDirectSQLAccessEvent?.Invoke(this, e);

            // The script can override the event's decision on direct SQL; a denial throws the
            // resource error text.
            if (ScriptProvider?.HasValidateDirectSQLAccess == true)
            {
                bool allowed = e.Allowed;
                ScriptProvider.ValidateDirectSQLAccess(e.SQL, e.ParameterNames, e.ParameterValues, ref allowed);
                e.Allowed = allowed;
            }

            if (!e.Allowed)
                throw new DAException(Properties.Resources.err_SQLNotPermitted);
        }


        /// <summary>
        /// Triggers the <see cref="BeforeProcessDeltaEvent"/> event and the BeforeProcessDelta script handler.
        /// </summary>
        /// <param name="e">A <see cref="DeltaEventArgs"/> object.</param>
        protected void TriggerBeforeProcessDelta(DeltaEventArgs e)
        {
            if (ScriptProvider?.HasBeforeProcessDelta == true)
            {
                ScriptProvider.BeforeProcessDelta(e.Delta);
            }

            BeforeProcessDeltaEvent?.Invoke(e.BusinessProcessor, e);
        }

        void IDataAbstractServiceEvents.TriggerBeforeProcessDelta(DeltaEventArgs e)
        {
            this.TriggerBeforeProcessDelta(e);
        }


        /// <summary>
        /// Triggers the <see cref="AfterProcessDeltaEvent"/> event and the AfterProcessDelta script handler.
        /// </summary>
        /// <param name="e">A <see cref="DeltaEventArgs"/> object.</param>
        protected void TriggerAfterProcessDelta(DeltaEventArgs e)
        {
            if (ScriptProvider?.HasAfterProcessDelta == true)
            {
                ScriptProvider.AfterProcessDelta(e.Delta);
            }
            AfterProcessDeltaEvent?.Invoke(e.BusinessProcessor, e);
        }

        void IDataAbstractServiceEvents.TriggerAfterProcessDelta(DeltaEventArgs e)
        {
            this.TriggerAfterProcessDelta(e);
        }

        /// <summary>
        /// Triggers the <see cref="BeforeProcessChangeEvent"/> event and the BeforeProcessDeltaChange script handler.
        /// </summary>
        /// <param name="e">A <see cref="DeltaChangeEventArgs"/> object.</param>
        protected void TriggerBeforeProcessChange(DeltaChangeEventArgs e)
        {
            if (ScriptProvider?.HasBeforeProcessDeltaChange == true)
            {
                // The script gets the current CanRemove value and its answer is stored before the
                // .NET event runs.
                bool canRemove = e.CanRemove;
                ScriptProvider.BeforeProcessDeltaChange(e.Delta, e.DeltaChange, e.WasRefreshed, ref canRemove);
                e.CanRemove = canRemove;
            }
            BeforeProcessChangeEvent?.Invoke(e.BusinessProcessor, e);
        }

        void IDataAbstractServiceEvents.TriggerBeforeProcessChange(DeltaChangeEventArgs e)
        {
            this.TriggerBeforeProcessChange(e);
        }

        /// <summary>
        /// Triggers the <see cref="AfterProcessChangeEvent"/> event and the AfterProcessDeltaChange script handler.
        /// </summary>
        /// <param name="e">A <see cref="DeltaChangeEventArgs"/> object.</param>
        protected void TriggerAfterProcessChange(DeltaChangeEventArgs e)
        {
            if (ScriptProvider?.HasAfterProcessDeltaChange == true)
            {
                ScriptProvider.AfterProcessDeltaChange(e.Delta, e.DeltaChange, e.WasRefreshed);
            }
            AfterProcessChangeEvent?.Invoke(e.BusinessProcessor, e);
        }

        void IDataAbstractServiceEvents.TriggerAfterProcessChange(DeltaChangeEventArgs e)
        {
            this.TriggerAfterProcessChange(e);
        }

        /// <summary>
        /// Triggers the <see cref="AfterSqlGenerationEvent"/> event.
        /// </summary>
        /// <param name="e">A <see cref="SqlGenerationEventArgs"/> object.</param>
        protected void TriggerAfterSqlGeneration(SqlGenerationEventArgs e)
        {
            AfterSqlGenerationEvent?.Invoke(e.BusinessProcessor, e);
        }

        void IDataAbstractServiceEvents.TriggerAfterSqlGeneration(SqlGenerationEventArgs e)
        {
            this.TriggerAfterSqlGeneration(e);
        }

        /// <summary>
        /// Triggers the <see cref="ProcessErrorEvent"/> event and the OnProcessError script handler.
        /// </summary>
        /// <param name="e">A <see cref="DeltaChangeErrorEventArgs"/> object.</param>
        protected void TriggerProcessError(DeltaChangeErrorEventArgs e)
        {
            // Whether processing continues after an error starts from RollbackUpdatesOnError
            // (default false, so continue). The script may change it, and then the event handlers.
            e.CanContinue = !RollbackUpdatesOnError;
            if (ScriptProvider?.HasProcessError == true)
            {
                var canContinue = e.CanContinue;
                var exception = e.Exception;
                ScriptProvider.ProcessError(e.Delta, e.DeltaChange, ref canContinue, ref exception);
                e.Exception = exception;
                e.CanContinue = canContinue;
            }
            ProcessErrorEvent?.Invoke(e.BusinessProcessor, e);
        }

        void IDataAbstractServiceEvents.TriggerProcessError(DeltaChangeErrorEventArgs e)
        {
            this.TriggerProcessError(e);
        }

        #endregion

        #region Protected method usable by custom dispatchers or descendant services

        /// <summary>
        /// Registers a BusinessProcessor with this service.
        /// </summary>
        /// <param name="processor">The <see cref="BusinessProcessor"/> to register.</param>
        public void RegisterBusinessProcessor(BusinessProcessor processor)
        {
			// Keyed by ReferencedDataTable, ignoring case. A second processor for the same table
			// replaces the first. This accesses ServiceSchema and so loads the schema if needed.
			this.fBusinessProcessors[processor.ReferencedDataTable] = processor;
			var table = this.ServiceSchema.DataTables.FindItem(processor.ReferencedDataTable);
			// A processor for a table missing from the schema stays registered, but its command
			// names are left as they are.
			if (table == null) return;

			if (processor.AutoGenerateInsert)
				processor.InsertCommandName = table.InsertCommand;
			if (processor.AutoGenerateUpdate)
				processor.UpdateCommandName = table.UpdateCommand;
			if (processor.AutoGenerateDelete)
				processor.DeleteCommandName = table.DeleteCommand;
		}

        /// <summary>
        /// Unregisters a BusinessProcessor.
        /// </summary>
        /// <param name="processor">The <see cref="BusinessProcessor"/> to remove.</param>
        public void UnregisterBusinessProcessor(BusinessProcessor processor)
        {
            if (this.fBusinessProcessors.ContainsKey(processor.ReferencedDataTable))
                this.fBusinessProcessors.Remove(processor.ReferencedDataTable);
		}

        /// <summary>
        /// Gets the <see cref="Delta"/>s that are detail tables of the specified <see cref="Delta"/> via a <see cref="SchemaRelationship"/> of the <see cref="ServiceSchema"/>.
        /// </summary>
        /// <param name="master">The master <see cref="Delta"/></param>
        /// <param name="deltas">All deltas of the update request</param>
        /// <returns>A <see cref="NamedObjectCollection&lt;T&gt;"/> of <see cref="Delta"/> that has a <see cref="SchemaRelationship"/> connected table to the <see cref="Delta"/></returns>
        private NamedObjectCollection<Delta> GetDetailDeltas(Delta master, NamedObjectCollection<Delta> deltas)
        {
            NamedObjectCollection<Delta> retVal = new NamedObjectCollection<Delta>();
            if(ServiceSchema.Relationships.Count == 0)
                return retVal;

            foreach (SchemaRelationship relation in ServiceSchema.Relationships)
            {
                // Self-referencing relationships are skipped, so a table is never listed as its
                // own detail.
                if(String.Equals(relation.MasterDataTableName, relation.DetailDataTableName, StringComparison.OrdinalIgnoreCase))
                    continue;

                if(!String.Equals(relation.MasterDataTableName, master.Name, StringComparison.OrdinalIgnoreCase))
                    continue;

                Delta detailDelta;
                if(!deltas.FindItem(relation.DetailDataTableName, out detailDelta))
                    continue;

                // A detail table linked to the master by several relationships appears only once
                // in the result.
                if(!retVal.Contains(detailDelta.Name))
                    retVal.Add(detailDelta);
            }

            return retVal;
        }

        /// <summary>
        /// Converts master value to detail values.
        /// </summary>
        /// <param name="master"></param>
        /// <param name="detail"></param>
        private void SyncMasterDetailFieldValues(Delta master, NamedObjectCollection<Delta> detail)
        {
            SchemaField[] fields = master.Schema.Fields.GetPrimaryKeyFields();
            List<String> pkFields = new List<string>(fields.Length);
            for (int i = 0; i < fields.Length; i++)
            {
                pkFields.Add(fields[i].Name.ToUpperInvariant());
            }

            foreach (SchemaRelationship relation in this.ServiceSchema.Relationships)
            {
                if(!String.Equals(relation.MasterDataTableName, master.Name, StringComparison.OrdinalIgnoreCase))
                    continue;
                // Only relationships whose MasterFields string equals one of the master's primary
                // key field names, ignoring case, take part.
                if(!pkFields.Contains(relation.MasterFields.ToUpperInvariant()))
                    continue;

                Delta detailDelta;
                if(!detail.FindItem(relation.DetailDataTableName, out detailDelta))
                    continue;

                this.CheckRelationFieldTypes(relation);

                String masterFieldName = relation.MasterFields;
                String detailFieldName = relation.DetailFields;

                for (int masterIndex = 0; masterIndex < master.Count; masterIndex++)
                {
                    var masterChange = master[masterIndex];
                    // Only updated master rows propagate a key change, because inserts and deletes
                    // have no old key to match against. Example: master key 10 is updated to 11.
                    // Each detail change whose new foreign key is 10 gets old value 10 and new
                    // value 11.
                    if (masterChange.Type != ChangeType.Update)
                        continue;
                    for (int detailIndex = 0; detailIndex < detailDelta.Count; detailIndex++)
                    {
                        var detailChange = detailDelta[detailIndex];
                        if (detailChange.NewValues.get_Values(detailFieldName).Equals(masterChange.OldValues.get_Values(masterFieldName)))
                        {
                            detailChange.OldValues.set_Values(detailFieldName, detailChange.NewValues.get_Values(detailFieldName));
                            detailChange.NewValues.set_Values(detailFieldName, masterChange.NewValues.get_Values(masterFieldName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares types of <see cref="SchemaField"/> in <see cref="SchemaRelationship"/>
        /// </summary>
        /// <param name="relation"><see cref="SchemaRelationship"/> to check</param>
        private void CheckRelationFieldTypes(SchemaRelationship relation)
        {
            DataType masterFieldType = ServiceSchema.DataTables[relation.MasterDataTableName].Fields[relation.MasterFields].DataType;
            DataType detailFieldType = ServiceSchema.DataTables[relation.DetailDataTableName].Fields[relation.DetailFields].DataType;

            switch (masterFieldType)
            {
                // An auto-increment master key matches its plain integer counterpart in the
                // detail. Example: AutoInc against Integer passes, while LargeAutoInc against
                // Integer throws.
                case DataType.AutoInc: masterFieldType = DataType.Integer; break;
                case DataType.LargeAutoInc: masterFieldType = DataType.LargeInt; break;
            }

            if(masterFieldType != detailFieldType)
                throw new DAException(String.Format("Data Types mismatch in relation {0}", relation.Name));
        }
        #endregion

        #region Internal helpers to reduce code duplication
        /// <summary>
        /// Returns the same array it received after changing it in place.
        /// </summary>
        static string[] UpdateTargetTableNames(string[] tableNames, TableRequestInfo[] requestInfo)
        {
            for (int i = 0; requestInfo != null && i < requestInfo.Length; i++)
            {
                if (!(requestInfo[i] is TableRequestInfoV6))
                    continue;

                // Only a TableRequestInfoV6 entry named "@dasqldata" is resolved, and only when
                // exactly one table name is extracted from its SQL. Otherwise the placeholder name
                // stays. The array is changed in place, so the caller's array sees the new names.
                if (!string.Equals(tableNames[i], "@dasqldata", StringComparison.OrdinalIgnoreCase))
                    continue;

                var query = (SelectQuery)SQLParser.Parse((requestInfo[i] as TableRequestInfoV6).Sql);
                var names = TableNameExtractor.GetTableNames(query.Select);
                if (names?.Length == 1)
                    tableNames[i] = names[0];
            }

            return tableNames;
        }

        /// <summary>
        /// Legacy request entries are replaced in place with a TableRequestInfoV5 holding the same
        /// filter, schema flag, limit and parameters. Null entries and V5/V6 entries are left as
        /// they are.
        /// </summary>
        static void UpdateTableRequestInfo(TableRequestInfo[] requestInfo)
        {
            for (int i = 0; requestInfo != null && i < requestInfo.Length; i++)
            {
                var tableRequest = requestInfo[i];
                if (tableRequest == null)
                    continue;

                if (tableRequest is TableRequestInfoV5)
                    continue;

                if (tableRequest is TableRequestInfoV6)
                    continue;

                var requestV5 = new TableRequestInfoV5();
                requestV5.UserFilter = tableRequest.UserFilter;
                requestV5.IncludeSchema = tableRequest.IncludeSchema;
                requestV5.MaxRecords = tableRequest.MaxRecords;
                requestV5.Parameters = tableRequest.Parameters;

                requestInfo[i] = requestV5;
            }
        }

        /// <summary>
        /// Table names must be unique ignoring case; null and empty names are skipped. Example:
        /// Orders and ORDERS throw, while Orders, null and "" pass.
        /// </summary>
        static void CheckTableNamesUniqueness(string[] tableNames)
        {
            var names = new Dictionary<string, int>(tableNames?.Length ?? 0);
            for (int i = 0; i < tableNames?.Length; i++)
            {
                var name = tableNames[i]?.ToUpperInvariant();
                if (string.IsNullOrEmpty(name))
                    continue;

                if (names.ContainsKey(name))
                    throw new DAException("Provided target table name is not unique: {0}", tableNames[i]);

                names.Add(name, 1);
            }
        }

        static TableRequestInfoV5 InjectDynamicWhere(WhereExpression whereExpression, TableRequestInfo requestInfo)
        {
            // Without an expression there is nothing to inject, and null is returned.
            if (whereExpression == null)
                return null;

            // DASQL requests carry their own SQL, so a WHERE cannot be injected into them.
            if (requestInfo is TableRequestInfoV6)
                throw new NotSupportedException();

            // With no request at all, a new one is built that carries only the injected WHERE,
            // with schema off and MaxRecords -1.
            if (requestInfo == null)
            {
                TableRequestInfoV5 newRequestInfo = new TableRequestInfoV5();
                newRequestInfo.IncludeSchema = false;
                newRequestInfo.MaxRecords = -1;
                newRequestInfo.WhereClause = whereExpression.ToXmlNode();

                return newRequestInfo;
            }

            // An existing V5 request is modified in place: the injected WHERE is combined with the
            // one the client sent.
            if (requestInfo is TableRequestInfoV5 requestInfoV5)
            {
                WhereExpression reqWhere = WhereExpression.FromXmlNode(requestInfoV5.WhereClause);
                requestInfoV5.WhereClause = WhereExpression.Combine(whereExpression, reqWhere).ToXmlNode();

                return requestInfoV5;
            }
            else
            {
                // A legacy request has no WHERE of its own, so the new V5 copy carries only the
                // injected expression.
                TableRequestInfoV5 newRequestInfoV5 = new TableRequestInfoV5();

                newRequestInfoV5.IncludeSchema = requestInfo.IncludeSchema;
                newRequestInfoV5.MaxRecords = requestInfo.MaxRecords;
                newRequestInfoV5.Parameters = requestInfo.Parameters;
                newRequestInfoV5.UserFilter = requestInfo.UserFilter;
                newRequestInfoV5.WhereClause = whereExpression.ToXmlNode();

                return newRequestInfoV5;
            }
        }

        /// <summary>
        /// This class is used as a wrapper for <see cref="TableRequestInfo"/>
        /// </summary>
        private sealed class TableRequestWrapper
        {
            #region Properties
            /// <summary>
            /// Gets a DynamicField names requested to be returned.
            /// </summary>
            public string[] DynamicSelectFieldNames => (this._requestInfo as TableRequestInfoV5)?.DynamicSelectFieldNames;

            /// <summary>
            /// Gets or sets the parameter names as <see cref="string"/> array.
            /// </summary>
            public string[] ParameterNames { get; private set; }

            /// <summary>
            /// Gets or sets the parameter values as <see cref="object"/> array.
            /// </summary>
            public object[] ParameterValues { get; private set; }

            /// <summary>
            /// Gets a DynamicField where clause requested to be returned.
            /// </summary>
            public System.Xml.XmlNode WhereClause => (this._requestInfo as TableRequestInfoV5)?.WhereClause;

            /// <summary>
            /// Gets a value indicating whether the table has been created via DasSql.
            /// </summary>
            public bool IsDASqlRequest => RequestInfoV6 != null;

            /// <summary>
            /// Gets the <see cref="TableRequestInfoV5"/>.
            /// </summary>
            public TableRequestInfoV5 RequestInfoV5 => _requestInfo as TableRequestInfoV5;

            /// <summary>
            /// Gets the <see cref="TableRequestInfoV6"/>.
            /// </summary>
            public TableRequestInfoV6 RequestInfoV6 => _requestInfo as TableRequestInfoV6;

            /// <summary>
            /// Gets a the requested maximum records..
            /// </summary>
            public int MaxRecords => this._requestInfo == null ? -1 : this._requestInfo.MaxRecords;

            /// <summary>
            /// Gets a value indicating whether to return the schema.
            /// </summary>
            public bool IncludeSchema => this._requestInfo != null && this._requestInfo.IncludeSchema;

            #endregion
            /// <summary>
            /// Sets the request info
            /// </summary>
            public void SetRequestInfo(TableRequestInfo requestInfo)
            {
                this._requestInfo = requestInfo;

                // Cleared first so that a request without parameters does not keep the arrays of
                // an earlier request.
                this.ParameterNames = null;
                this.ParameterValues = null;

                if (this._requestInfo?.Parameters == null)
                    return;

                // Names and values are copied into separate arrays. Edits to these arrays do not
                // reach the request's DataParameter objects until they are written back
                // explicitly.
                this.ParameterNames = new string[this._requestInfo.Parameters.Length];
                this.ParameterValues = new object[this._requestInfo.Parameters.Length];

                for (int i = 0; i < this._requestInfo.Parameters.Length; i++)
                {
                    this.ParameterNames[i] = this._requestInfo.Parameters[i].Name;
                    this.ParameterValues[i] = this._requestInfo.Parameters[i].Value;
                }
            }
            #region Private fields
            private TableRequestInfo _requestInfo;
            #endregion
        }

        void GetDataViaDASql(string tableName, TableRequestInfoV6 requestInfo, DataStreamer streamer, bool allowPrivateAccess)
        {
            if (!fAllowExecuteDASQL)
                throw new DAException("Execution of DASQL has been disabled.");

            string sql = requestInfo.Sql;

            // As for table requests, the event is attached only for this call and detached in
            // finally, so the shared processor does not collect duplicates.
            if (BeforeExecutingGetDataReaderEvent != null)
                fDASqlProcessor.BeforeExecutingGetDataReader += BeforeExecutingGetDataReaderEvent;

            // A missing connection counts as "no transaction", so a begin is attempted in that
            // case as well.
            bool tempTransaction = this.fConnection == null || !this.fConnection.InTransaction;

            try
            {
                if (tempTransaction)
                {
                    this.BeginTransaction(ref this.fConnection);
                }

                // A MaxRecords of 0 is passed on as -1, the same value the wrapper uses when no
                // request is given.
                int maxRecords = requestInfo.MaxRecords != 0 ? requestInfo.MaxRecords : -1;

                this.DASqlProcessor.GetData(tableName, sql, null, requestInfo.Parameters, this.fConnection, this.ServiceSchema, streamer, maxRecords, allowPrivateAccess);

                if (tempTransaction)
                {
                    this.CommitTransaction(this.fConnection);
                }
            }
            catch (Exception)
            {
                if (tempTransaction)
                {
                    this.RollbackTransaction(this.fConnection);
                }
                throw;
            }
            finally
            {
                if (BeforeExecutingGetDataReaderEvent != null)
                    fDASqlProcessor.BeforeExecutingGetDataReader -= BeforeExecutingGetDataReaderEvent;
            }
        }

        void GetDataViaTableRequest(string tableName, TableRequestWrapper requestInfo, DataStreamer streamer, bool allowPrivateAccess)
        {
            if(!fAllowDynamicSelect && requestInfo.DynamicSelectFieldNames != null)
                throw new DAException("DynamicSelect support has been disabled (GetData)");

            if(!fAllowDynamicWhere && requestInfo.WhereClause != null)
                throw new DAException("DynamicWhere support has been disabled (GetData)");

            SchemaDataTable tableSchema = this.ServiceSchema.FindDataset(tableName);
            if (tableSchema == null) 
				throw new DASchemaException("Schema Table not found: " + tableName);

			if (!allowPrivateAccess && !tableSchema.IsPublic)
                throw new DAException("Schema Table cannot be accessed remotely: " + tableName);

            // The request must carry at least as many parameters as the schema table declares;
            // extra ones are allowed. Example: a schema with 2 parameters rejects a request with 1
            // and accepts one with 3.
            int requestParamsLength = requestInfo.ParameterNames?.Length ?? 0;
            int schemaParamsLength = tableSchema.Parameters.Count;
            if(requestParamsLength < schemaParamsLength)
                throw new DAException("Schema Table parameters were not provided: " + tableName);

            for (int i = 0; i < schemaParamsLength; i++)
            {
                // Unnamed request parameters take the name of the schema parameter at the same
                // position. Example: request names "" and "CustID" against schema parameters From
                // and CustID become From and CustID.
                requestInfo.ParameterNames[i] = !string.IsNullOrEmpty(requestInfo.ParameterNames[i]) ? requestInfo.ParameterNames[i] : tableSchema.Parameters[i].Name;
            }

            ValidateSchemaObjectAccessEventArgs validationEventArgs;

            validationEventArgs = new ValidateSchemaObjectAccessEventArgs(this.fConnection, tableName, tableSchema, requestInfo.ParameterNames, requestInfo.ParameterValues, this.ServiceSchema, true);
            this.TriggerValidateDataTableAccess(validationEventArgs);
            // The validation handler may swap in a different table schema, and that schema is the
            // one queried below.
            tableSchema = validationEventArgs.ObjectSchema as SchemaDataTable;

            // Validated names and values are written back into the request's own parameters. A
            // renamed parameter is replaced by a new DataParameter; otherwise only its value is
            // updated. This relies on UpdateTableRequestInfo having turned every non-DASQL request
            // into a TableRequestInfoV5.
            for (int i = 0; i < requestParamsLength; i++)
            {
                if(requestInfo.RequestInfoV5.Parameters[i].Name != validationEventArgs.ParameterNames[i])
                    requestInfo.RequestInfoV5.Parameters[i] = new DataParameter(validationEventArgs.ParameterNames[i], validationEventArgs.ParameterValues[i]);
                else
                    requestInfo.RequestInfoV5.Parameters[i].Value = validationEventArgs.ParameterValues[i];
            }

            BusinessProcessor businessProcessor = this.GetBusinessProcessor(tableName, false);

            BeforeGetTableDataEventArgs be = new BeforeGetTableDataEventArgs(businessProcessor, tableName, requestInfo.RequestInfoV5);
            this.TriggerBeforeGetTableData(be);

            WhereExpression additionalWhere = be.AdditionalWhere;
            if (additionalWhere != null)
            {
                // An extra WHERE supplied by a BeforeGetTableData handler is validated against the
                // table before it is merged into the request.
                ServiceSchema.ValidateDynamicWhere(tableSchema, additionalWhere);

                // The wrapper is reset from the handler's request, because a handler may replace
                // the request object and its parameter arrays must follow.
                requestInfo.SetRequestInfo(InjectDynamicWhere(additionalWhere, be.RequestInfo));
            }
            else
            {
                requestInfo.SetRequestInfo(be.RequestInfo);
            }

            // The transaction is opened before the try block, so a failure to begin it is not
            // followed by a rollback here.
            bool tempTransaction = this.fConnection == null || !this.fConnection.InTransaction;
            if (tempTransaction)
            {
                this.BeginTransaction(ref this.fConnection);
            }

            // The reader event is hooked only for this call and unhooked in finally. Without the
            // unhook, handlers would pile up on the shared schema object across requests.
            if (BeforeExecutingGetDataReaderEvent != null)
                this.ServiceSchema.BeforeExecutingGetDataReader += BeforeExecutingGetDataReaderEvent;

            try
            {
                if (tableSchema is SchemaUnionDataTable schemaUnionTable)
                    GetDataViaTableRequestFromUnionTable(schemaUnionTable, requestInfo, streamer);
                else
                    GetDataViaTableRequestFromPlainTable(tableSchema, requestInfo, streamer);

                if (tempTransaction)
                {
                    this.CommitTransaction(this.fConnection);
                }
            }
            catch (Exception)
            {
                if (tempTransaction)
                {
                    this.RollbackTransaction(this.fConnection);
                }
                throw;
            }
            finally
            {
                if (BeforeExecutingGetDataReaderEvent != null)
                    this.ServiceSchema.BeforeExecutingGetDataReader -= BeforeExecutingGetDataReaderEvent;
            }
        }

        void GetDataViaTableRequestFromUnionTable(SchemaUnionDataTable tableSchema, TableRequestWrapper requestInfo, DataStreamer streamer)
        {
            // A union table is streamed as one result: it is opened once, each source table's rows
            // are appended under their source index, and it is closed once.
            DataForAppend dataAttempt = streamer.BeginWriteDataReader(tableSchema, requestInfo.DynamicSelectFieldNames, requestInfo.MaxRecords, requestInfo.IncludeSchema);

            SchemaUnionSourceTableCollection sources = tableSchema.SourceTables;
            if (sources != null)
            {
                int tableIndex = 0;
                foreach (var unionSource in sources)
                {
                    // select clause item names must be source-scpecific
                    SchemaColumnMappingCollection mappings = unionSource.ColumnMappings;
                    String[] oldFieldNames = null;
                    if (requestInfo.DynamicSelectFieldNames != null)
                    {
                        // Field names are cloned per source, so one source's column mapping does
                        // not leak into the next. A requested name with a mapping is replaced by
                        // that mapping's SQLOrigin.
                        oldFieldNames = requestInfo.DynamicSelectFieldNames.Clone() as String[];
                        if(mappings != null)
                        {
                            for (int i = 0; i < requestInfo.DynamicSelectFieldNames.Length; i++)
                            {
                                SchemaColumnMapping columnMapping = mappings.FindItem(requestInfo.DynamicSelectFieldNames[i]);
                                if (columnMapping != null)
                                    oldFieldNames[i] = columnMapping.SQLOrigin;
                            }
                        }
                    }

                    XmlNode requestWhere = requestInfo.WhereClause;
                    if (requestWhere != null)
                    {
                        // The client WHERE is rewritten for each source, with its table number,
                        // its table name and its field names, because every source query is
                        // generated separately.
                        WhereExpression where = WhereExpression.FromXmlNode(requestWhere);

                        where.ApplySourceTableNumber(tableIndex);
                        where.ApplyTableMapping(tableSchema.Name, unionSource.Name);
                        where.ApplyFieldMapping(mappings);

                        requestWhere = where.ToXmlNode();
                    }

                    SchemaColumnMappingCollection readerMappings;
                    IDbCommand cmd = null;
                    try
                    {
                        using (IDataReader reader = this.ServiceSchema.GetDataReader(fConnection, unionSource.Name, oldFieldNames, requestWhere, requestInfo.ParameterNames, requestInfo.ParameterValues, out readerMappings, out cmd))
                        {
                            streamer.WriteDataReaderData(reader, readerMappings, dataAttempt, tableIndex);
                        }
                    }
                    finally
                    {
                        // The command is disposed even when reading fails. It stays null if
                        // GetDataReader throws before assigning it.
                        cmd?.Dispose();
                    }

                    tableIndex++;
                }
            }

            streamer.EndWriteDataReader(dataAttempt);
        }

        void GetDataViaTableRequestFromPlainTable(SchemaDataTable tableSchema, TableRequestWrapper requestInfo, DataStreamer streamer)
        {
            IDbCommand cmd = null;
            try
            {
                SchemaColumnMappingCollection readerMappings;
                using (IDataReader reader = this.ServiceSchema.GetDataReader(fConnection, tableSchema, requestInfo.DynamicSelectFieldNames, requestInfo.WhereClause, requestInfo.ParameterNames, requestInfo.ParameterValues, out readerMappings, out cmd))
                {
                    streamer.WriteDataReader(reader, tableSchema, requestInfo.DynamicSelectFieldNames, requestInfo.MaxRecords, requestInfo.IncludeSchema, readerMappings);
                }
            }
            finally
            {
                cmd?.Dispose();
            }
        }
        #endregion
        #region Service model methods, intended for public consumption

        /// <summary>
        /// Gets data from tables on the server, and returns a serialized data stream for all tables requested.
        /// </summary>
        protected void InternalGetData(string[] tableNames, TableRequestInfo[] requestInfo, DataStreamer streamer, bool allowPrivateAccess)
        {
            this.CheckConnection();
            this.InitializeServiceSchemaAndScriptProvider(false);

            // The order matters. "@dasqldata" placeholders are resolved to real table names first,
            // so the uniqueness check compares real names. Legacy requests are upgraded before the
            // wrappers read them.
            tableNames = UpdateTargetTableNames(tableNames, requestInfo);
            UpdateTableRequestInfo(requestInfo);
            CheckTableNamesUniqueness(tableNames);

            TriggerBeforeGetData(new DataAbstractServiceGetDataEventArgs(this, tableNames, requestInfo));

            for (int i = 0; i < (tableNames?.Length ?? 0); i++)
            {
                // A new wrapper is used for each table, so parameter arrays never carry over
                // between tables.
                var requestWrapper = new TableRequestWrapper();

                // Tables listed beyond the end of requestInfo get a wrapper with no request, which
                // means MaxRecords -1 and no schema.
                if (i <= (requestInfo?.Length ?? 0) - 1)
                    requestWrapper.SetRequestInfo(requestInfo[i]);

                if (requestWrapper.IsDASqlRequest)
                    this.GetDataViaDASql(tableNames[i], requestWrapper.RequestInfoV6, streamer, allowPrivateAccess);
                else
                    this.GetDataViaTableRequest(tableNames[i], requestWrapper, streamer, allowPrivateAccess);
            }

            TriggerAfterGetData(new DataAbstractServiceGetDataEventArgs(this, tableNames, requestInfo));
        }

        /// <summary>
        /// Updates the data in tables on the server from a serialized data stream with multiple deltas, and returns a serialized data stream with updated deltas.
        /// </summary>
        protected void InternalUpdateData(NamedObjectCollection<Delta> deltas, bool allowPrivateAccess)
        {
            // Every delta is checked before any event fires or a transaction starts. One
            // non-public or read-only table rejects the whole batch with nothing written.
            for (int i = 0; i < deltas.Count; i++)
            {
                SchemaDataTable schema = deltas[i].Schema;
                if (!allowPrivateAccess && !schema.IsPublic)
                    throw new DAException("Schema Table cannot be accessed remotely ({0})", schema.Name);

                if (schema.ReadOnly) 
					throw new DAException("Schema Table is read-only and cannot be updated ({0})", schema.Name);
            }

            bool transactionStarted = false;

            try
            {
                this.InitializeServiceSchemaAndScriptProvider(false);

                DataAbstractServiceUpdateDataEventArgs ea = new DataAbstractServiceUpdateDataEventArgs(this, deltas);
                TriggerBeforeUpdateData(ea);

                // AutoTransaction comes from the BeforeUpdateData handlers. A transaction is
                // opened only when no transaction is already running, and only one opened here is
                // committed or rolled back by this method.
                transactionStarted = ea.AutoTransaction && (fConnection == null || !fConnection.InTransaction);
                if (transactionStarted)
                {
                    this.BeginTransaction(ref this.fConnection);
                }

                List<String> processedDeltas = new List<string>(deltas.Count);

                // With no update rules at all, every delta is processed with insert, update and
                // delete allowed, whatever ProcessAllDeltas is set to.
                bool processAll = ServiceSchema.UpdateRules.Count == 0;

				if (processAll == false)
                {
                    foreach (SchemaUpdateRule rule in ServiceSchema.UpdateRules)
                    {
                        Delta foundDelta;
                        if (!deltas.FindItem(rule.DataTableName, out foundDelta))
                            continue;

						// Master-detail key propagation is prepared only when the rule allows
						// inserts; otherwise no detail deltas are passed on.
						ProcessDelta(foundDelta, rule.AllowInsert, rule.AllowUpdate, rule.AllowDelete,
                                     rule.AllowInsert ? GetDetailDeltas(foundDelta, deltas) : null);

                        if(!processedDeltas.Contains(foundDelta.Name))
                            processedDeltas.Add(foundDelta.Name);
                    }
                }
                // This second pass covers deltas the rules did not name, with all three operations
                // allowed. Example: rules name only Orders and the request carries Orders and
                // OrderLines. OrderLines is processed here when ProcessAllDeltas is true.
                // Otherwise its changes stay pending and are marked Failed below.
                if ((fProcessAllDeltas || processAll) && deltas != null)
                {
                    foreach (Delta delta in deltas)
                    {
						if (processAll || !processedDeltas.Contains(delta.Name))
                        {
                            this.ProcessDelta(delta, true, true, true, GetDetailDeltas(delta, deltas));
                        }
                    }
                }

                // AfterUpdateData fires before the commit, so a handler that throws still causes a
                // rollback of a transaction opened here.
                TriggerAfterUpdateData(ea);

				if (transactionStarted)
                {
                    CommitTransaction(this.fConnection);
                }
                // Runs after the commit. Any change still Pending is reported to the client as
                // Failed, and an existing message is kept.
                if (deltas != null)
                {
                    foreach (Delta delta in deltas)
                    {
                        if (delta != null)
                        {
                            foreach (DeltaChange change in delta)
                            {
                                if (change.Status == ChangeStatus.Pending)
                                {
                                    change.Status = ChangeStatus.Failed;
                                    change.Message = change.Message ?? "Change was not processed";
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The error event gets fresh arguments carrying the exception. Exceptions from its
                // handlers are swallowed so that the original error is the one rethrown.
                DataAbstractServiceUpdateDataEventArgs ea = new DataAbstractServiceUpdateDataEventArgs(this, deltas);
                ea.Error = e;
                try
                {
                    TriggerUpdateDataError(ea);
                }
                catch (Exception) { }
                if (transactionStarted)
                {
                    RollbackTransaction(this.fConnection);
                }
                throw;
			}
		}

		/// <summary>
		/// Executes a specific command contained in a schema document.
		/// </summary>
		protected int InternalExecuteCommand(string commandName, DataParameter[] inputParameters, out DataParameter[] outputParameters, bool allowPrivateAccess)
        {
            if (!fAllowDataAccess)
                throw new DAException("Data access has been disabled (ExecuteCommand)");

            if (!fAllowExecuteCommands)
				throw new DAException("Execution of commands has been disabled (ExecuteCommand)");

			this.CheckConnection();

            SchemaCommand command = this.ServiceSchema.Commands.FindItem(commandName);
            if (command == null)
                throw new DASchemaException("Schema Command not found: " + (!string.IsNullOrEmpty(commandName) ? commandName : "<<>>"));

			string[] parameterNames = null;
            object[] parameterValues = null;
            if (inputParameters != null)
            {
                parameterNames = new string[inputParameters.Length];
                parameterValues = new object[inputParameters.Length];
                for (int i = 0; i < parameterNames.Length; i++)
                {
                    // Unnamed input parameters take the name of the schema command parameter at
                    // the same position.
                    parameterNames[i] = !string.IsNullOrEmpty(inputParameters[i].Name) ? inputParameters[i].Name : command.Parameters[i].Name;
                    parameterValues[i] = inputParameters[i].Value;
                }
            }

            ValidateSchemaObjectAccessEventArgs ea;

            ea = new ValidateSchemaObjectAccessEventArgs(this.fConnection, commandName, command, parameterNames, parameterValues, this.ServiceSchema, true);
            TriggerValidateCommandExecution(ea);
            command = ea.ObjectSchema as SchemaCommand;

			// The public check uses the command returned by validation, which a handler may have
			// swapped.
			if (!allowPrivateAccess && !command.IsPublic)
                throw new DAException("Schema Command cannot be accessed remotely: " + commandName);

			IDbCommand cmd = this.ServiceSchema.NewCommand(this.fConnection, commandName, parameterNames, parameterValues, out var sqlParameterNames);

			// BeforeExecuteCommand receives the caller's original input parameters, not the names
			// filled in above.
			DataAbstractServiceExecuteCommandEventArgs be = new DataAbstractServiceExecuteCommandEventArgs(this, cmd, commandName, inputParameters);
            TriggerBeforeExecuteCommand(be);

			int result = 0;
			bool tempTransaction = !this.fConnection.InTransaction;

			try
            {
                if (tempTransaction)
                {
                    BeginTransaction(ref this.fConnection);
                    // Read back from the connection for the same reason: after a vetoed begin
                    // there is no transaction, so the command runs without one and nothing is
                    // committed or rolled back.
                    tempTransaction = this.fConnection.InTransaction;
                }

				if (tempTransaction)
				{
					cmd.Transaction = this.fConnection.CurrentTransaction;

					result = cmd.ExecuteNonQuery();
					CommitTransaction(this.fConnection);
				}
				else
				{
					result = cmd.ExecuteNonQuery();
				}
            }
            catch (Exception)
            {
                if (tempTransaction)
                    RollbackTransaction(this.fConnection);
				
                throw;
            }

			be.AffectedRows = result;
            TriggerAfterExecuteCommand(be);

			// Every SQL parameter name is reported back with the provider prefix removed. A DBNull
			// value becomes null.
			int outputCount = sqlParameterNames?.Length ?? 0;
			outputParameters = new DataParameter[outputCount];
            for (int i = 0; i < outputCount; i++)
            {
                outputParameters[i] = new DataParameter();
                outputParameters[i].Name = SqlParametersParser.RemovePrefix(sqlParameterNames[i], fConnection.DataProviderInfo.ParameterNameSymbol);
                // The collection indexer returns an object; an IDataParameter is unwrapped to its
                // value.
                object parameterValue = cmd.Parameters[sqlParameterNames[i]];
				if (parameterValue is IDataParameter parameter)
					parameterValue = parameter.Value;
				
                parameterValue = parameterValue != DBNull.Value ? parameterValue : null;
                outputParameters[i].Value = parameterValue;
            }

            return result;
        }

		/// <summary>
		/// Processes a specific <see cref="Delta"/> within a transaction.
		/// </summary>
		protected virtual void ProcessDelta(Delta delta, bool allowInsert, bool allowUpdate, bool allowDelete, NamedObjectCollection<Delta> detailDeltas)
        {
            BusinessProcessor processor = this.GetBusinessProcessor(delta.Name, true);

            // The processor raises its events through this service only for the duration of the
            // call. The reference is cleared in finally, so a registered processor does not keep
            // pointing at this service between requests.
            processor.ServiceEvents = this;
            try
            {
                processor.ProcessDelta(this.fConnection, this.ServiceSchema, delta, allowInsert, allowUpdate, allowDelete);
            }
            finally
            {
                processor.ServiceEvents = null;
            }

            // Key values are synchronized after the master has been processed, so detail deltas
            // processed afterwards carry the master's new key values.
            if(detailDeltas != null && detailDeltas.Count > 0)
                SyncMasterDetailFieldValues(delta, detailDeltas);
        }

        /// <summary>
        /// Gets the data-source schema for the service schema document or for a selected table of command.
        /// </summary>
        protected string InternalGetSchema(string filter, bool allowPrivateAccess)
        {
            XmlDocument xmlDoc = new XmlDocument();

            this.TriggerBeforeGetSchema(new DataAbstractServiceGetSchemaEventArgs(this, filter));

			// The filter argument is only handed to the events; the whole schema is cloned.
			// Private objects are included only for local access.
			var schema = this.ServiceSchema.Clone(allowPrivateAccess);
			schema.Reduce();

			((IXmlSerializable)(object)schema).SaveToXml(xmlDoc);

            this.TriggerAfterGetSchema(new DataAbstractServiceAfterGetSchemaEventArgs(this, filter, xmlDoc));

            return xmlDoc.InnerXml;
        }
        #endregion


        #endregion

        #region Inherited interface implementation

        BranoMex.DataAbstract.Schema.Schema IDataAbstractLocalServiceAccess.ServiceSchema
        {
            get { return this.ServiceSchema; }
        }

        void IDataAbstractLocalServiceAccess.GetData(string[] tableNames, TableRequestInfo[] requestInfo, DataStreamer streamer)
        {
            InternalGetData(tableNames, requestInfo, streamer, true);
        }

        void IDataAbstractLocalServiceAccess.UpdateData(NamedObjectCollection<Delta> deltas)
        {
            InternalUpdateData(deltas, true);
        }

        int IDataAbstractLocalServiceAccess.ExecuteCommand(string commandName, DataParameter[] parameters)
        {
            return this.InternalExecuteCommand(commandName, parameters, out _, true);
        }

        int IDataAbstractLocalServiceAccess.ExecuteCommandEx(string commandName, DataParameter[] inputParameters, out DataParameter[] outputParameters)
        {
            return this.InternalExecuteCommand(commandName, inputParameters, out outputParameters, true);
        }

        Stream IServiceHttpInfo.GetContentStream(string aPath, out bool aCloseStream, out string aContentType)
        {
            // HTTP schema access needs both switches. The stream is rewound before return and
            // belongs to the caller, which closes it.
            if (!fAllowSchemaAccess || !fAllowHttpSchemaAccess)
                throw new DAException("Schema access has been disabled (HTTP)");

            Stream stream = new MemoryStream();
            this.ServiceSchema.Serialization.SaveToStream(stream);
            stream.Seek(0L, SeekOrigin.Begin);

            aCloseStream = true;
            aContentType = "text/xml";
            return stream;
        }

        void IDataAbstractServiceQueryValidatorEvents.RaiseValidateSchemaTableAccessEvent(SchemaTableAccessRequest requestInfo)
        {
            ValidateSchemaObjectAccessEventArgs e = new ValidateSchemaObjectAccessEventArgs(requestInfo.Connection, requestInfo.TableName, requestInfo.TableSchema, null, null, this.ServiceSchema, true);
            this.TriggerValidateDataTableAccess(e);

            // The handler's choice of connection and table schema is handed back to the DASQL
            // validator.
            requestInfo.Connection = e.Connection;
            requestInfo.TableSchema = e.ObjectSchema as SchemaDataTable;
        }

        WhereExpression IDataAbstractServiceQueryValidatorEvents.RaiseBeforeGetTableDataEvent(string tableName)
        {
            BeforeGetTableDataEventArgs e = new BeforeGetTableDataEventArgs(this.GetBusinessProcessor(tableName, false), tableName, null);
            this.TriggerBeforeGetTableData(e);

            return e.AdditionalWhere;
        }

        #endregion


        #region Datastream

        /// <summary>
        /// Serialize a group of deltas
        /// </summary>
        protected virtual Binary SerializeDeltas(NamedObjectCollection<Delta> deltas)
        {
            Binary result = new Binary();
            try
            {
                ServiceDataStreamer.InitializeStreamer(result, StreamerInitialization.Write);
                for (int i = 0; i < deltas.Count; i++)
                {
                    ServiceDataStreamer.WriteDelta(deltas[i]);
                }
            }
            finally
            {
                ServiceDataStreamer.FinalizeStreamer();
            }
            return result;
        }

		/// <summary>
		/// Deserialize a group of deltas
		/// </summary>
		protected virtual NamedObjectCollection<Delta> DeserializeDeltas(Binary source)
        {
            var deltas = new NamedObjectCollection<Delta>();
            ServiceDataStreamer.InitializeStreamer(source, StreamerInitialization.ReadFromBeginning);
            try
            {
                // Only Delta elements are read from the stream; other element types are skipped.
                foreach (StreamElementInfo element in ServiceDataStreamer.Elements.Values)
                {
                    if (element.ElementType != StreamElementType.Delta)
                        continue;

                    Delta delta = ServiceDataStreamer.ReadDelta(ServiceSchema, element.Name);
                    if (delta != null)
                    {
                        foreach (var change in delta)
                        {
                            // Original rows are fetched lazily: each change calls back into
                            // OnChangeGetOriginalRow only when something asks for them.
                            change.OnGetOriginalRow = this.OnChangeGetOriginalRow;
						}
					}

					deltas.Add(delta);
                }
            }
            finally
            {
                ServiceDataStreamer.FinalizeStreamer();
            }
            return deltas;
        }
        #endregion

        #region SimpleDataAbstractService

        /// <summary>
        /// Gets data for simple clients.
        /// </summary>
        public SimpleDataResult[] SimpleGetData(SimpleRequestInfo[] requestInfo)
        {
            if (!fAllowDataAccess)
                throw new DAException("Data access has been disabled (GetData)");

            String[] tableNames = new String[requestInfo?.Length ?? 0];
            TableRequestInfo[] tableRequest = new TableRequestInfo[requestInfo?.Length ?? 0];

            for (int i = 0; i < requestInfo?.Length; i++)
            {
                SimpleRequestInfo simpleRequest = requestInfo[i];

                TableRequestInfo request;

                // A request with neither Table nor Where is sent as DASQL. Its SQL text also
                // serves as its table name.
                if (string.IsNullOrEmpty(simpleRequest.Where) && string.IsNullOrEmpty(simpleRequest.Table))
                {
                    request = new TableRequestInfoV6();
                    (request as TableRequestInfoV6).Sql = simpleRequest.SQL;
                    tableNames[i] = simpleRequest.SQL;
                }
                else
                {
                    request = new TableRequestInfoV5();
                    tableNames[i] = simpleRequest.Table;

                    if (!string.IsNullOrEmpty(simpleRequest.Where))
                    {
                        (request as TableRequestInfoV5).WhereClause = WhereParser.Parse(simpleRequest.Where).ToXmlNode();
                    }
                }

                request.IncludeSchema = simpleRequest.IncludeSchema;
                request.MaxRecords = simpleRequest.MaxRecords;
                request.Parameters = BuildParameters(simpleRequest);

                tableRequest[i] = request;
            }

            SimpleDataSerializer ds = new SimpleDataSerializer();
            // Rows are gathered into Target rather than written to the stream, so an empty memory
            // stream is enough to initialize the serializer.
            ds.InitializeStreamer(new System.IO.MemoryStream(new byte[0]), StreamerInitialization.Write);
            ds.Target = new SimpleDataResult[requestInfo?.Length ?? 0];

            for (int i = 0; i < ds.Target.Length; i++)
            {
                if (requestInfo[i].SimpleMode)
                {
                    ds.Target[i] = new SimpleDataResultEx();
                    // Simple-mode results always carry the schema.
                    tableRequest[i].IncludeSchema = true;
                }
                else
                {
                    ds.Target[i] = new SimpleDataResult();
                }
            }

            try
            {
                this.InternalGetData(tableNames, tableRequest, ds, false);
            }
            finally
            {
                ds.FinalizeStreamer();
            }

            return ds.Target;
        }


        /// <summary>
        /// Updates the data in tables on the server from simple deltas, and returns processed deltas.
        /// </summary>
        public SimpleDelta[] SimpleUpdateData(SimpleDelta[] delta)
        {
            if (!fAllowDataAccess)
                throw new DAException("Data access has been disabled (UpdateData)");

            if (!fAllowUpdates)
                throw new DAException("Data updates have been disabled (UpdateData)");

            this.CheckConnection();

            int deltaSize = delta?.Length ?? 0;
            if (deltaSize == 0)
                return null;

            var deltas = new NamedObjectCollection<Delta>();
            for (int i = 0; i < deltaSize; i++)
            {
                Delta item = new Delta(this.ServiceSchema.FindDataset(delta[i].TableName));

                // The delta joins the collection before its table is checked.
                deltas.Add(item);

                if (!item.Schema.IsPublic)
                    throw new DAException("{0} is not accessible.", item.Name);

                if (item.Schema.ReadOnly)
                    throw new DAException("{0} is read-only.", item.Name);

				SchemaField[] deltaFields = new SchemaField[delta[i].Fields?.Length ?? 0];
                int[] deltaFieldMap = new int[delta[i].Fields?.Length ?? 0];
                for (int t = 0; t < deltaFields.Length; t++)
                {
                    deltaFields[t] = item.Schema.Fields.FindItem(delta[i].Fields[t]);
                    // Maps each field position in the request to that field's index in the
                    // change's value array.
                    deltaFieldMap[t] = item.GetFieldIndexInValueArray(delta[i].Fields[t]);
                }

                for (int t = 0; t < delta[i].Rows?.Length; t++)
                {
                    SimpleDeltaChange changeRow = delta[i].Rows[t];

                    // Old values may be missing only on inserts, and new values only on deletes.
                    // They are replaced by all-null arrays of the right length. Example: 3 fields
                    // and an insert with no old values gives 3 nulls.
                    if ((changeRow.OldValues?.Length ?? 0) != deltaFields.Length)
                    {
                        if (changeRow.Mode != SimpleDataMode.Insert)
                            throw new DAException(String.Format("Row: {0} of delta {1} has {2} old columns but {3} are expected", t, item.Name, changeRow.OldValues?.Length ?? 0, delta[i].Fields?.Length ?? 0));
                        else
                            changeRow.OldValues = new String[deltaFields.Length];
                    }

                    if ((changeRow.NewValues?.Length ?? 0) != deltaFields.Length)
                    {
                        if (changeRow.Mode != SimpleDataMode.Delete)
                            throw new DAException(String.Format("Row: {0} of delta {1} has {2} new columns but {3} are expected", t, item.Name, changeRow.NewValues?.Length ?? 0, delta[i].Fields?.Length ?? 0));
                        else
                            changeRow.NewValues = new String[deltaFields.Length];
                    }

                    var change = item.Add(t);

                    switch (changeRow.Mode)
                    {
                        case SimpleDataMode.Insert: change.Type = ChangeType.Insert; break;
                        case SimpleDataMode.Update: change.Type = ChangeType.Update; break;
                        case SimpleDataMode.Delete: change.Type = ChangeType.Delete; break;
                    }


                    for (int b = 0; b < deltaFields.Length; b++)
                    {
                        change.NewValues.set_Values(deltaFieldMap[b], SimpleTypeConverter.ConvertType(changeRow.NewValues[b], deltaFields[b].DataType));
                        change.OldValues.set_Values(deltaFieldMap[b], SimpleTypeConverter.ConvertType(changeRow.OldValues[b], deltaFields[b].DataType));
                    }
				}
			}

			this.InternalUpdateData(deltas, false);

            SimpleDelta[] results = new SimpleDelta[deltas.Count];

            for (int i = 0; i < deltas.Count; i++)
            {
                results[i] = new SimpleDelta();
                Delta d = deltas[i];

                // The result lists every schema field of the table, not only the fields the client
                // sent.
                results[i].TableName = d.Schema.Name;
                results[i].Fields = new String[d.Schema.Fields.Count];

                for (int f = 0; f < results[i].Fields.Length; f++)
                {
                    results[i].Fields[f] = d.Schema.Fields[f].Name;
                }

                var rows = new SimpleDeltaChange[d.Count];
                results[i].Rows = rows;

                for (int t = 0; t < rows.Length; t++)
                {
                    rows[t] = new SimpleDeltaChange();

                    // An Applied or Resolved change reports no error. Any other status reports its
                    // message, or "Error" when there is none.
                    if (d[t].Status == ChangeStatus.Applied || d[t].Status == ChangeStatus.Resolved)
                        rows[t].Error = null;
                    else
                        rows[t].Error = d[t].Message ?? "Error";

                    rows[t].OldValues = new String[results[i].Fields.Length];
                    rows[t].NewValues = new String[results[i].Fields.Length];
                    for (int j = 0; j < results[i].Fields.Length; j++)
                    {
                        rows[t].OldValues[j] = SimpleTypeConverter.ConvertType(d[t].OldValues.get_Values(j), d.Schema.Fields[j].DataType);
                        rows[t].NewValues[j] = SimpleTypeConverter.ConvertType(d[t].NewValues.get_Values(j), d.Schema.Fields[j].DataType);
                    }
                }
            }
            return results;
        }
        #endregion


    }
}
