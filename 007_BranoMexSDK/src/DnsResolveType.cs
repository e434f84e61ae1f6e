/*
 * Two DNS resolution modes, Once and Always, pinned to 0 and 1.
 */
namespace BranoMex.SDK
{
	public enum DnsResolveType
	{
		Once = 0,
		Always = 1
	}
}
