/*
 * Invokes a named event using the given sink handlers and message.
 */
namespace BranoMex.SDK
{
	public interface ICustomEventInvoker
	{
		void Invoke(string eventName, IROEventSinkHandlers handlers, IMessage message);
	}
}
