/*
 * Describes an IP server channel by pairing its ServerChannel with one Connection. The local and
 * remote addresses are read from that connection's data socket each time they are asked for.
 */
using System.Net;
using BranoMex.InternetPack;

namespace BranoMex.SDK.Server
{
    public class IpServerChannelInfo : ServerChannelInfo, IIpServerChannelInfo
    {
        private Connection _connection;

        public IpServerChannelInfo(ServerChannel serverChannel, Connection connection) : base(serverChannel) => this._connection = connection;

        public Connection Connection { get { return _connection; } }

        /// <summary>
        /// The cast throws if the socket's endpoint is not an IPEndPoint.
        /// </summary>
        public IPEndPoint LocalEndPoint => (IPEndPoint)_connection.DataSocket.LocalEndPoint;

        public IPEndPoint RemoteEndPoint => (IPEndPoint)_connection.DataSocket.RemoteEndPoint;
    }
}
