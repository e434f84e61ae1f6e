using System.Collections.Generic;

namespace BranoMex.SDK.Server
{
	/// <summary>
	/// A server channel that can be announced through ZeroConf: its port, and the values that go
	/// into the TXT record of its registration.
	/// </summary>
	public interface IZeroConfServerChannel
	{
		int Port { get; }
		string ChannelType { get; }
		bool IsTlsEnabled { get; }
		IEnumerable<string> Messages { get; }
		IEnumerable<KeyValuePair<string, string>> CustomParameters { get; }
	}
}
