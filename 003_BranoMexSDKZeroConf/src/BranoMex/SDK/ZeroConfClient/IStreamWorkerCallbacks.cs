using System.Collections.Generic;

namespace BranoMex.SDK.ZeroConfClient
{
	/// <summary>
	/// What a StreamWorker reports to its owner: the stream closed, a data package, or a control
	/// package other than SetMaxLength.
	/// </summary>
	public interface IStreamWorkerCallbacks
	{
		void Disconnected(StreamWorker worker);
		void Data(StreamWorker worker, byte[] data);
		void ControlCommand(StreamWorker worker, string name, KeyValuePair<string, byte[]>[] parameters);
	}
}
