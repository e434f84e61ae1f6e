/*
 * Names two application roles, Server and Client.
 */
namespace BranoMex.SDK
{
	public enum ApplicationType
	{
		Server,
		Client
	}
}
