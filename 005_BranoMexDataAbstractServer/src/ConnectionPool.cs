/*
 * Pools connections for one ConnectionDefinition and builds each new instance through the
 * CreateInstance hook from that definition's name and current connection string. Carrying the
 * definition's name is what lets ConnectionManager.ReleaseConnection find this pool again.
 */
using System;
using BranoMex.Common.Pooling;

namespace BranoMex.DataAbstract.Server
{
    public class ConnectionPool : CustomObjectPool<IAbstractConnection>
    {
        ConnectionDefinition fDefinition;

        IAbstractConnection CreateConnection()
        {
            return new BaseConnection(ConnectionDefinition.Name, ConnectionDefinition.ConnectionString, false);
        }

        void DisposeConnection(IAbstractConnection connection)
        {
            try
            {
                // Closes the connection only if it is open, then disposes it. Any exception is
                // swallowed so that DropInstance finishes even for a broken connection.
                if (connection.Connected)
                    connection.Close();
                connection.Dispose();
            }
            catch (Exception)
            {
            }
        }

        public ConnectionPool(ConnectionDefinition connectionDefinition)
            : this(connectionDefinition, default(PoolBehavior), -1, -1)
        {
        }

        public ConnectionPool(ConnectionDefinition connectionDefinition, PoolBehavior poolBehavior, int maxPoolSize, int waitTimeout)
            : base(null, poolBehavior, 0, maxPoolSize, waitTimeout)
        {
            CreateInstance += CreateConnection;
            fDefinition = connectionDefinition;
        }

        /// <summary>
        /// Takes an acquired connection out of the pool for good and disposes it.
        /// </summary>
        public void DropInstance(IAbstractConnection connection)
        {
            // Releasing first makes the connection non-acquired. It is then removed from the idle
            // list so it cannot be handed out again, and finally disposed.
            ReleaseInstance(connection);
            ExposeNonAcquiredInstances(instances => instances.Remove(connection));
            DisposeConnection(connection);
        }

        public ConnectionDefinition ConnectionDefinition
        {
            get { return fDefinition; }
            private set { fDefinition = value; }
        }
    }
}
