/*
 * Extension methods that fill a dependency container. RegisterServices scans user assemblies for
 * service classes. RegisterSDK registers Engine's current session and event sink managers as
 * singletons. Both return the same container, so calls can be chained.
 */
namespace BranoMex.SDK.Server
{
	public static class DependencyContainerExtensions
	{
		public static IDependencyContainer RegisterServices(this IDependencyContainer container)
		{
			var registrator = new DependencyContainerRegistrar(container);
			registrator.RegisterServices();

			return container;
		}

		public static IDependencyContainer RegisterSDK(this IDependencyContainer container, INetworkServer server)
		{
			// The managers are read at this moment, so Engine's properties must be assigned before
			// the call. Reassigning them later does not change the objects the container already
			// holds.
			container.RegisterSingleton(typeof(ISessionManager), Engine.SessionManager);
			container.RegisterSingleton(typeof(IEventSinkManager), Engine.EventSinkManager);

			return container;
		}
	}
}
