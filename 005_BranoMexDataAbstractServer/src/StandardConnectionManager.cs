/*
 * Defines event argument types for connection events in a small hierarchy. The base type carries
 * the connection and the next adds a status. BeforeAcquireConnectionEventArgs fixes that status to
 * BeforeAcquire and adds a connection name, its only settable member, so a handler can change the
 * name it carries.
 */
namespace BranoMex.DataAbstract.Server
{
    using System;
    using System.Transactions;
    using BranoMex.Common;

    public class AbstractConnectionEventArgs : EventArgs
    {
        private readonly IAbstractConnection fConnection;

        public AbstractConnectionEventArgs(IAbstractConnection connection)
            : base()
        {
            this.fConnection = connection;
        }

        public IAbstractConnection Connection { get { return fConnection; } }
    }

    public class ConnectionOperationEventArgs : AbstractConnectionEventArgs
    {
        private readonly ConnectionStatus fStatus;

        public ConnectionOperationEventArgs(IAbstractConnection connection, ConnectionStatus status)
            : base(connection)
        {
            fStatus = status;
        }

        public ConnectionStatus Status { get { return fStatus; } }
    }

    public class BeforeAcquireConnectionEventArgs : ConnectionOperationEventArgs
    {
        private string fConnectionName;

        public BeforeAcquireConnectionEventArgs(IAbstractConnection connection, string connectionName)
            : base(connection, ConnectionStatus.BeforeAcquire)
        {
            this.fConnectionName = connectionName;
        }

        public string ConnectionName { get { return fConnectionName; } set { fConnectionName = value; } }
    }
}
