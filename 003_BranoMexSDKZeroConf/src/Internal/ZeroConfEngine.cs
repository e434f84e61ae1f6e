namespace BranoMex.SDK.ZeroConf.Internal
{
	/// <summary>
	/// ROZeroConfHub is the only engine this enum offers.
	/// </summary>
	public enum ZeroConfEngine
	{
		ROZeroConfHub
	}
}
