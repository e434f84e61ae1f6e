/*
 * Declares callback signatures that receive a ConnectionManager and a connection; the failure form
 * adds the exception.
 */
using System;
using System.Xml.Serialization;
using BranoMex.SDK;
using BranoMex.SDK.Server;

namespace BranoMex.DataAbstract.Server
{
    public delegate void ConnectionNotificationDelegate(ConnectionManager sender, Data.IAbstractConnection connection);
    public delegate void ConnectionFailedDelegate(ConnectionManager sender, Data.IAbstractConnection connection, Exception exception);
}
