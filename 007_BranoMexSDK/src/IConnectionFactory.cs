/*
 * Builds a server connection from a Socket, and a client connection from a Binding.
 */
using System.Net.Sockets;

namespace BranoMex.SDK
{
	public interface IConnectionFactory
	{
		Connection CreateServerConnection(Socket socket);
		Connection CreateClientConnection(Binding binding);
	}
}
