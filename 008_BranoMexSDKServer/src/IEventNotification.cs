/*
 * Defines a queue-and-stream callback type and methods to register or unregister such callbacks.
 */
using System.IO;

namespace BranoMex.SDK.Server
{
	public delegate void NewEventMessageHandler(IMessageQueue caller, Stream data);

	public interface IEventNotification
	{
		void RegisterEvent(NewEventMessageHandler eventHandler);
		void UnregisterEvent(NewEventMessageHandler eventHandler);
	}
}
