/*
 * Reads and writes header values by name through a string indexer.
 */
namespace BranoMex.SDK
{
	public interface IHttpHeader
	{
		string this[string name] { get; set; }
	}
}
