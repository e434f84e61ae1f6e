/*
 * A worker contract with a read-only owner, a settable data connection, and Setup.
 */
using BranoMex.InternetPack;

namespace BranoMex.SDK
{
	public interface IAsyncWorker
	{
		object Owner { get; }
		Connection DataConnection { get; set; }
		void Setup();
	}
}
