/*
 * Declares a source that enumerates IApiRoute entries for API methods.
 */
using System.Collections.Generic;

namespace BranoMex.SDK.Server.HttpApi
{
    public interface IApiRouteProvider
    {
        IEnumerable<IApiRoute> GetApiMethodRoutes();
    }
}
