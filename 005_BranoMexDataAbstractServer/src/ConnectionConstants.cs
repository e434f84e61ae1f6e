/*
 * Builds the default connections file path by replacing the entry assembly's file extension with
 * .daConnections.
 */
using System.IO;
using System.Reflection;

namespace BranoMex.DataAbstract.Server
{
	public static class ConnectionConstants
	{
		public const string DaConnectionsExt = ".daConnections";

		public static string GetDefaultFileName()
		{
			return Path.ChangeExtension(Assembly.GetEntryAssembly().Location, DaConnectionsExt);
		}
	}
}
