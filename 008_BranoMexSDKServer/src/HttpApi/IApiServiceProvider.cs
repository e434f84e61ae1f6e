/*
 * Declares a lookup returning the ServiceInfo for a named service.
 */
using BranoMex.SDK.Rodl;

namespace BranoMex.SDK.Server.HttpApi
{
    public interface IApiServiceProvider
    {
        ServiceInfo GetService(string serviceName);
    }
}
