/*
 * Two event data classes with public read-only fields: one holds a connection and the exception
 * from its failure, the other holds just the connection.
 */
using System;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
    public class ConnectionFailedEventArgs : System.EventArgs
    {
        /// <summary>
        /// These are fields, not properties, and the constructor fixes both.
        /// </summary>
        public readonly IAbstractConnection Connection;
        public readonly Exception Exception;

        public ConnectionFailedEventArgs(IAbstractConnection connection, System.Exception exception)
        {
            Connection = connection;
            Exception = exception;
        }
    }

    public class ConnectionNotificationEventArgs : System.EventArgs
    {
        public readonly IAbstractConnection Connection;

        public ConnectionNotificationEventArgs(IAbstractConnection connection)
        {
            Connection = connection;
        }
    }
}
