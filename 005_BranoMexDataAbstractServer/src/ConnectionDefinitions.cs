/*
 * Describes one named database connection, holding its connection string, its type and its own
 * connection pool, plus an XML-serializable collection of such definitions in which one entry can
 * be the default. Changing the connection string clears the pool, so connections built from the
 * old string are not handed out again.
 */
using BranoMex.Common.Collections;
using BranoMex.Common.Xml;
using BranoMex.Common.Pooling;

namespace BranoMex.DataAbstract.Server
{
    [XmlRename("Definition")]
    public class ConnectionDefinition : NamedObjectWithDefault
    {
        string fConnectionString;
        readonly ConnectionPool fPool;

        public ConnectionDefinition()
            : this(string.Empty, string.Empty, default(PoolBehavior))
        {
        }

        public ConnectionDefinition(string name, string connectionString, PoolBehavior poolBehavior = default(PoolBehavior), int maxPoolSize = -1, int waitTimeout = -1)
            : base(name, null)
        {
            // The pool must exist before the connection string is assigned, because the setter
            // calls Pool.Clear and would otherwise dereference a null pool.
            fPool = new ConnectionPool(this, poolBehavior, maxPoolSize, waitTimeout);
            ConnectionString = connectionString;
        }

		public string Description { get; set; }
        public string ConnectionString
        {
            get { return fConnectionString; }
            set
            {
                // Assigning the same text leaves the pool untouched; only a real change clears it.
                if (fConnectionString == value)
                    return;
                fConnectionString = value;
                Pool.Clear();
            }
        }

        public string ConnectionType { get; set; }

        [XmlSkip]
        public ConnectionPool Pool
        {
            get { return fPool; }
        }
    }

    [XmlListOptions(typeof(ConnectionDefinition))]
    public class ConnectionDefinitionCollection : NamedObjectCollectionWithDefault<ConnectionDefinition>
    {
        public ConnectionDefinitionCollection(bool caseInsensitive)
            : base(caseInsensitive)
        {
        }

        public ConnectionDefinitionCollection()
        {
        }
    }
}
