/*
 * Receives events either as a built message or as a raw stream.
 */
using System.IO;

namespace BranoMex.SDK
{
	public interface IEventReceiver
	{
		void Dispatch(IMessage message);
		void Dispatch(Stream stream);
	}
}
