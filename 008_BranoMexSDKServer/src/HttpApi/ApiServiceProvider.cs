/*
 * Looks up a service by name through the engine's service manager.
 */
namespace BranoMex.SDK.Server.HttpApi
{
	internal sealed class ApiServiceProvider : IApiServiceProvider
	{
		public ServiceInfo GetService(string serviceName)
		{
			return Engine.ServiceManager.FindService(serviceName);
		}
	}
}
