/*
 * Hands out database connections by definition name, taken from that definition's pool or built
 * fresh when pooling is off, and takes them back on release. Pool settings such as behavior,
 * maximum size and wait interval live on the manager and are pushed into every definition's pool,
 * which is why each load path re-applies them after reading XML. A background timer walks the idle
 * connections of every pool and closes those unused for longer than ConnectionPoolTimeout. Unless
 * a designer hosts it or it is built with register set to false, the instance registers with
 * Engine on construction and unregisters on disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using BranoMex.Common;
using BranoMex.Common.Collections;
using BranoMex.Common.Xml;
using BranoMex.SDK.Exceptions;
using BranoMex.Common.Pooling;

namespace BranoMex.DataAbstract.Server
{

    [XmlRename("Connections")]
    public class ConnectionManager : SerializableComponent
    {
        /// <summary>
        /// True while a designer hosts the manager: it then neither registers with the Engine nor
        /// runs its idle timer.
        /// </summary>
        public bool Designing
        {
            get { return DesignMode; }
        }

        /// <summary>
        /// Bounds in milliseconds for the idle-check period; SetupTimer clamps half of the pool
        /// timeout into this range.
        /// </summary>
        private const int TIMER_PERIOD_MIN = 60000; //1 minute
        private const int TIMER_PERIOD_MAX = 600000; //10 minutes

        PoolTransactionBehaviour fTranBehaviour;
        bool _enableAdoConnectionPooling;
        int _connectionPoolTimeout;
        bool fEnabled;
        int _maxPoolSize; 
        bool _registerInstance;
        PoolBehavior _poolingBehavior;
        int _waitIntervalSeconds;
        int _poolTimeout;
        Timer _timer;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlSkip]
		public ConnectionDefinition DefaultConnectionDefinition
        {
            get { return (ConnectionDefinition)ConnectionDefinitions.DefaultItem; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlSkip]
        public string DefaultConnectionName {
            get
            {
                var def = DefaultConnectionDefinition;
                if (def != null)
                    return def.Name;
                return "";
            }
        }

        /// <summary>
        /// Replaces any running timer. A timeout of 0 leaves no timer, so idle connections are
        /// never evicted, while a negative timeout still gets the one-minute minimum period.
        /// </summary>
        private void SetupTimer(int connectionTimeout)
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            if (connectionTimeout == 0)
                return;

            // The timer checks twice per timeout. The default 600 seconds gives 300000 ms, which
            // is inside the range. A timeout of 60 gives 30000, raised to 60000, and 3600 gives
            // 1800000, cut to 600000.
            int timerPeriod = connectionTimeout * 1000 / 2;
            timerPeriod = Math.Max(TIMER_PERIOD_MIN, timerPeriod);
            timerPeriod = Math.Min(TIMER_PERIOD_MAX, timerPeriod);

            _timer = new Timer(TimerCallback, null, timerPeriod, timerPeriod);
        }

        /// <summary>
        /// Runs on a thread-pool thread and hands each pool's non-acquired connections to
        /// CheckPoolInstances.
        /// </summary>
        void TimerCallback(object state)
        {
            if (ConnectionDefinitions != null)
            {
                foreach (var connectionDefinition in ConnectionDefinitions)
                {
                    connectionDefinition.Pool.ExposeNonAcquiredInstances(CheckPoolInstances);
                }
            }
        }

        /// <summary>
        /// Stale items are collected first and removed afterwards, because removing nodes from the
        /// LinkedList while enumerating it would break the enumeration. An item is stale when
        /// LastUsed plus ConnectionPoolTimeout seconds lies before the current UTC time. For
        /// example, with 600 seconds a connection last used at 10:00 is removed by the first tick
        /// after 10:10.
        /// </summary>
        private void CheckPoolInstances(LinkedList<IAbstractConnection> instances)
        {
            var itemsToRemove = new List<IAbstractConnection>();
            if (instances != null)
            {
                foreach (var item in instances)
                {
                    if (item.LastUsed.AddSeconds(ConnectionPoolTimeout) < DateTime.UtcNow)
                    {
                        itemsToRemove.Add(item);
                    }
                }
            }
            if (itemsToRemove != null)
            {
                foreach (var itemToRemove in itemsToRemove)
                {
                    instances.Remove(itemToRemove);
                    itemToRemove.Close();
                    itemToRemove.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets the defaults shared by every constructor. Pooling is on, ADO pooling is off and
        /// releasing inside a transaction fails. The timer is started before ConnectionDefinitions
        /// exists, which is why TimerCallback checks it for null.
        /// </summary>
        void InitializeInstance(bool register)
        {
            _enableAdoConnectionPooling = false;
            _connectionPoolTimeout = 600;
            if (!Designing)
                SetupTimer(_connectionPoolTimeout);
            _maxPoolSize = 0;
            _poolingBehavior = default(PoolBehavior);
            ConnectionDefinitions = new ConnectionDefinitionCollection();
            fTranBehaviour = PoolTransactionBehaviour.Fail;
            fEnabled = true;
            _registerInstance = register;
            if (!Designing && _registerInstance)
                Engine.RegisterConnectionManager(this);
        }

        /// <summary>
        /// Pushes the behavior into every existing pool and stores it so that AddDefinition gives
        /// it to definitions added later.
        /// </summary>
        void SetPoolBehavior(PoolBehavior poolBehavior)
        {
            for (var i = 0; i < ConnectionDefinitions.Count; i++)
            {
                ConnectionDefinitions[i].Pool.Behavior = poolBehavior;
            }

            _poolingBehavior = poolBehavior;
        }

        /// <summary>
        /// Applies the size to each existing pool and stores it for definitions added later.
        /// </summary>
        void SetMaxPoolSize(int poolSize)
        {
            if (ConnectionDefinitions != null)
            {
                foreach (var connectionDefinition in ConnectionDefinitions)
                {
                    connectionDefinition.Pool.MaxPoolSize = poolSize;
                }
            }
            _maxPoolSize = poolSize;
        }

        /// <summary>
        /// The property is kept in seconds, but pools take milliseconds, with -1 for zero or
        /// negative values: 5 becomes 5000 and 0 becomes -1.
        /// </summary>
        void SetWaitIntervalSeconds(int waitInterval)
        {
            _waitIntervalSeconds = waitInterval;
            waitInterval = waitInterval > 0 ? (waitInterval * 1000) : -1;
            for (var i = 0; i < ConnectionDefinitions.Count; i++)
            {
                ConnectionDefinitions[i].Pool.WaitTimeOut = waitInterval;
            }
        }

        /// <summary>
        /// Lets a processor chosen for this connection string rewrite its ADO pooling setting.
        /// </summary>
        private string SetupAdoPoolingParameter(string connectionString, bool enablePooling)
        {
            var processor = ConnectionStringProcessor.Create(connectionString);
            return processor.SetupAdoPooling(enablePooling);
        }

        /// <summary>
        /// Produces a connection for one definition without opening it. The definition's connection
        /// string is rewritten first, and the setter clears the pool only if that rewrite changes
        /// the text. With pooling on, the pool supplies an instance and an exhausted pool becomes a
        /// DAException naming the definition. With pooling off, a new BaseConnection is built and
        /// ConnectionCreated is raised.
        /// </summary>
        IAbstractConnection AcquireConnection(ConnectionDefinition connectionDefinition)
        {
            connectionDefinition.ConnectionString = SetupAdoPoolingParameter(connectionDefinition.ConnectionString, EnableAdoConnectionPooling);
            IAbstractConnection conn;
            if (PoolingEnabled)
            {
                try
                {
                    conn = connectionDefinition.Pool.AcquireInstance();
                }
                catch (ObjectPoolExhaustedException)
                {
                    throw new DAException("All connections are currently in use: " + connectionDefinition.Name);
                }
            }
            else
            {
                conn = new BaseConnection(connectionDefinition.Name, connectionDefinition.ConnectionString);
                if (ConnectionCreated != null)
                    ConnectionCreated(this, new ConnectionNotificationEventArgs(conn));
            }

            // Both creation paths shown build a BaseConnection, which the cast below relies on.
            if (conn == null)
                return null;

            ((BaseConnection)conn).ConnectionType = connectionDefinition.ConnectionType;

            return conn;
        }

        /// <summary>
        /// An empty name selects the default definition, and these overloads open the connection
        /// unless connect is false.
        /// </summary>
        public IAbstractConnection AcquireConnection()
        {
            return AcquireConnection(string.Empty, true);
        }

        public IAbstractConnection AcquireConnection(string name)
        {
            return AcquireConnection(name, true);
        }

        public IAbstractConnection AcquireConnection(bool connect)
        {
            return AcquireConnection(string.Empty, connect);
        }

		/// <summary>
		/// Resolves the definition by name, or takes the default for a null or empty name, then
		/// acquires a connection and opens it if asked. If opening fails, ConnectionFailed is
		/// raised and one more connection is acquired and opened; a second failure propagates to
		/// the caller. ConnectionAcquired fires only after a successful open, or at once when
		/// connect is false.
		/// </summary>
		public IAbstractConnection AcquireConnection(string name, bool connect)
		{
            ConnectionDefinition connectionDefinition;
            if (string.IsNullOrEmpty(name))
            {
                connectionDefinition = DefaultConnectionDefinition;
            }
            else
            {
                ConnectionDefinitions.FindItem(name, out connectionDefinition);
            }

            // Reached both for an unknown name and when no definition is marked as the default.
            if (connectionDefinition == null)
				throw new DAException("Unknown connection \"{0}\"", name);

            IAbstractConnection conn = AcquireConnection(connectionDefinition);
            if (conn == null)
                return null;

            if (connect)
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    if (PoolingEnabled)
                    {
                        // With pooling on, the broken instance is dropped and disposed, and the
                        // pool is cleared before the retry below.
                        connectionDefinition.Pool.DropInstance(conn);
                        connectionDefinition.Pool.Clear();
                    }
                    if (ConnectionFailed != null)
                        ConnectionFailed(this, new ConnectionFailedEventArgs(conn, e));
                    conn = AcquireConnection(connectionDefinition);
                    if (conn == null)
                        return null;
                    conn.Open();
                }
            }

            if (ConnectionAcquired != null)
                ConnectionAcquired(this, new ConnectionNotificationEventArgs(conn));

            return conn;
        }

        /// <summary>
        /// Unregisters under the same condition InitializeInstance used to register, so Engine
        /// registration stays balanced.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!Designing && _registerInstance)
                Engine.UnRegisterConnectionManager(this);
            base.Dispose(disposing);
        }

        public ConnectionManager()
            : this(true)
        {
        }

        public ConnectionManager(IContainer container)
            : base(container)
        {
            InitializeInstance(true);
        }

        /// <summary>
        /// Passing false keeps this instance out of Engine's registry.
        /// </summary>
        public ConnectionManager(bool register)
        {
            InitializeInstance(register);
        }

        [Category("Pooling")]
		[DefaultValue(PoolTransactionBehaviour.Fail)]
        [XmlSkip]
		public PoolTransactionBehaviour PoolTransactionBehaviour
		{
			get { return fTranBehaviour; }
			set { fTranBehaviour = value; }
		}

        /// <summary>
        /// When false, AcquireConnection builds unpooled connections and ReleaseConnection disposes
        /// them instead of returning them to a pool.
        /// </summary>
        [XmlSkip]
        [Category("Pooling")]
        [DefaultValue(true)]
        public bool PoolingEnabled
        {
            get { return fEnabled; }
            set { fEnabled = value; }
        }

        [XmlSkip]
        [Category("Pooling")]
        [DefaultValue(default(PoolBehavior))]
        public PoolBehavior PoolingBehavior
        {
            get { return _poolingBehavior; }
            set { SetPoolBehavior(value); }
        }

        [XmlSkip]
        [Category("Pooling")]
        [DefaultValue(0)]
        public int MaxPoolSize
        {
            get { return _maxPoolSize; }
            set { SetMaxPoolSize(value); }
        }

        [XmlSkip]
        [Category("Pooling")]
        [DefaultValue(0)]
        public int WaitIntervalSeconds
        {
            get { return _waitIntervalSeconds; }
            set { SetWaitIntervalSeconds(value); }
        }

        [Obsolete]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlSkip]
        public int PoolTimeoutSeconds
        {
            get { return _poolTimeout; }
            set { _poolTimeout = value; }
        }

        [XmlSkip]
        [Category("Pooling")]
        [DefaultValue(600)]
        [Description("Specifies the time in seconds during which connection can be idle in the pool. 0 as value means that connection will not de deleted from the pool")]
        public int ConnectionPoolTimeout
        {
            get
            {
                return _connectionPoolTimeout;
            }
            set
            {
                // Skips only when the value is unchanged and a timer already runs. An equal value
                // with no timer, such as 0 or a value set under a designer, still goes through.
                if (_connectionPoolTimeout == value && _timer != null)
                    return;

                _connectionPoolTimeout = value;

                // Under a designer the value is stored, but no timer is created.
                if(DesignMode)
                    return;

                SetupTimer(value);
            }
        }

        [XmlSkip]
        [Category("Pooling")]
        [DefaultValue(false)]
        [Description("Enables or disables ADO connecion pooling.")]
        public bool EnableAdoConnectionPooling
        {
            get
            {
                return _enableAdoConnectionPooling;
            }
            // A change clears every pool, because pooled connections were built with the old ADO
            // pooling setting. The new setting reaches connection strings on the next acquire.
            set
            {
                if (value == _enableAdoConnectionPooling)
                    return;

                if (ConnectionDefinitions != null)
                {
                    foreach (var connectionDefinition in ConnectionDefinitions)
                    {
                        connectionDefinition.Pool.Clear();
                    }
                }

                _enableAdoConnectionPooling = value;
            }
        }

        [XmlRename("Definitions")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ConnectionDefinitionCollection ConnectionDefinitions
        {
            get;
            private set;
        }

		public ConnectionDefinition AddDefinition(string name, string connectionString)
		{
		    return AddDefinition(name, connectionString, false);
		}

        /// <summary>
        /// The new definition's pool takes the manager's current pool settings, with the wait
        /// interval converted to milliseconds: 5 seconds becomes 5000. A definition with isDefault
        /// set is the one that empty-name acquisitions use.
        /// </summary>
        public ConnectionDefinition AddDefinition(string name, string connectionString, bool isDefault)
        {
            var connectionDefinition = new ConnectionDefinition(name, connectionString, PoolingBehavior, MaxPoolSize, (WaitIntervalSeconds * 1000));
			connectionDefinition.Default = isDefault;
            ConnectionDefinitions.Add(connectionDefinition);
            return connectionDefinition;
        }

        /// <summary>
        /// Prefers the .daConnections file beside the entry assembly. If there is none, it falls
        /// back to an embedded resource, and a missing resource raises DAException.
        /// </summary>
        public void Load()
        {
            string fn = ConnectionConstants.GetDefaultFileName();
            if (File.Exists(fn))
                LoadFromFile(fn);
            else
                LoadFromResource();
        }

        public void LoadFromFile()
        {
            LoadFromFile(string.Empty);
        }

        /// <summary>
        /// The pool settings are XmlSkip, so the manager's current values are re-applied to the
        /// definitions just read from the file.
        /// </summary>
        public void LoadFromFile(string filename)
        {
            var connectionFile = string.IsNullOrEmpty(filename)
                ? ConnectionConstants.GetDefaultFileName()
                : filename;

            ((IXmlSerializable)this).LoadFromFile(connectionFile);
            SetPoolBehavior(PoolingBehavior);
            SetMaxPoolSize(MaxPoolSize);
            SetWaitIntervalSeconds(WaitIntervalSeconds);
        }

        public void LoadFromResource(string resourceName = "")
        {
            LoadFromResource(resourceName, Assembly.GetEntryAssembly());
        }

        /// <summary>
        /// With no name, the resource is looked up as the assembly's file name with the
        /// .daConnections extension, so App.exe gives App.daConnections.
        /// </summary>
        public void LoadFromResource(string resourceName, Assembly assembly)
        {
            if (string.IsNullOrEmpty(resourceName))
                resourceName =
                    Path.ChangeExtension(
                        Path.GetFileName(assembly.Location), ConnectionConstants.DaConnectionsExt);

            var xml = ResourceAccess.RetrieveXmlResource(resourceName, assembly, ConnectionConstants.DaConnectionsExt);
            if (xml == null)
                throw new DAException("Cannot load Connection Definitions. Resource not found: " + resourceName);

            LoadFromXml(xml);
        }

        /// <summary>
        /// Re-applies the manager's pool settings, because the definitions read from XML built
        /// their pools with default values.
        /// </summary>
        public void LoadFromXml(System.Xml.XmlDocument xml)
        {
            ((IXmlSerializable)this).LoadFromXml(xml);
            SetPoolBehavior(PoolingBehavior);
            SetMaxPoolSize(MaxPoolSize);
            SetWaitIntervalSeconds(WaitIntervalSeconds);
        }

        /// <summary>
        /// Builds an unpooled connection with an empty name straight from a raw connection string,
        /// outside every definition, after applying the ADO pooling setting to that string.
        /// </summary>
        public IAbstractConnection AcquireNewConnection(string connectionString, bool connect)
        {
            connectionString = SetupAdoPoolingParameter(connectionString, EnableAdoConnectionPooling);
            var conn = new BaseConnection("", connectionString);
            if (ConnectionCreated != null)
                ConnectionCreated(this, new ConnectionNotificationEventArgs(conn));
            if (connect)
                conn.Open();
            if (conn != null && ConnectionAcquired != null)
                ConnectionAcquired(this, new ConnectionNotificationEventArgs(conn));
            return conn;
        }

        public void ReleaseConnection(IAbstractConnection connection)
        {
            ReleaseConnection(connection, true);
        }

		/// <summary>
		/// Settles any open transaction according to PoolTransactionBehaviour before the connection
		/// goes back. Fail throws and leaves the connection acquired, Rollback and Commit end the
		/// transaction, and Custom hands the connection to the CustomPoolTransactionBehavior
		/// handler, doing nothing if no handler is attached.
		/// </summary>
		public void ReleaseConnection(IAbstractConnection connection, bool keepInPool)
		{
			if (connection == null) return;

            if (connection.InTransaction)
            {
                switch (fTranBehaviour)
                {
                    case PoolTransactionBehaviour.Fail:
                        throw new DAException("Cannot release connection because its transaction is still active");
                    case PoolTransactionBehaviour.Rollback:
                        connection.RollbackTransaction();
                        break;
                    case PoolTransactionBehaviour.Commit:
                        connection.CommitTransaction();
                        break;
                    case PoolTransactionBehaviour.Custom:
                        if (CustomPoolTransactionBehavior != null)
                            CustomPoolTransactionBehavior(this, new ConnectionNotificationEventArgs(connection));
                        break;
                }
            }

			if (ConnectionReleased != null)
				ConnectionReleased(this, new ConnectionNotificationEventArgs(connection));

            // Stamped in UTC, the same clock CheckPoolInstances compares against when evicting
            // idle connections.
            connection.LastUsed = DateTime.UtcNow;

            // The owning pool is found through the connection's Name, which is the definition name
            // it was built with. With keepInPool set to false, the connection is dropped and
            // disposed instead of being kept for reuse.
            if (fEnabled)
            {
                ConnectionDefinition connectionDefinition;
                if (!ConnectionDefinitions.FindItem(connection.Name, out connectionDefinition))
                    throw new DAException("Unknown connection definition \"{0}\"", connection.Name);

                if(keepInPool)
                    connectionDefinition.Pool.ReleaseInstance(connection);
                else
                    connectionDefinition.Pool.DropInstance(connection);
            }
            else
                connection.Dispose();
        }

        /// <summary>
        /// Clears each definition's pool, the same step a change to EnableAdoConnectionPooling
        /// performs.
        /// </summary>
        public void ClearPool()
        {
            if (ConnectionDefinitions != null)
            {
                foreach (var connectionDefinition in ConnectionDefinitions)
                {
                    connectionDefinition.Pool.Clear();
                }
            }
        }

        /// <summary>
        /// Only unpooled connections built here raise ConnectionCreated; pooled ones are created
        /// inside ConnectionPool without it.
        /// </summary>
        public event EventHandler<ConnectionNotificationEventArgs> ConnectionCreated;
        public event EventHandler<ConnectionNotificationEventArgs> ConnectionAcquired;
        public event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;
        public event EventHandler<ConnectionNotificationEventArgs> ConnectionReleased;
        public event EventHandler<ConnectionNotificationEventArgs> CustomPoolTransactionBehavior;
    }
}
