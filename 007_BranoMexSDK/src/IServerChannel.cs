using System;

namespace BranoMex.SDK.Server
{
	/// <summary>
	/// What the ZeroConf registration (BranoMex.SDK.ZeroConf) needs of a server channel: whether it
	/// is open, and the moments it opens and closes. Kept here so that BranoMex.SDK.Server, which
	/// loads the ZeroConf assembly only through reflection, and that assembly see the same type.
	/// </summary>
	public interface IServerChannel
	{
		bool Active { get; }
		event EventHandler AfterOpen;
		event EventHandler BeforeClose;
	}
}
