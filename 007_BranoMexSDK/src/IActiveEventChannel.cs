/*
 * A client channel that can also register and unregister event receivers.
 */
namespace BranoMex.SDK
{
	public interface IActiveEventChannel : IClientChannel
	{
		void RegisterEventReceiver(IEventReceiver receiver);
		void UnregisterEventReceiver(IEventReceiver receiver);
	}
}
