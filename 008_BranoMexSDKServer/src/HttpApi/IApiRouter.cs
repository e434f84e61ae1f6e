/*
 * Declares a router with a route-loading step and a lookup by request method and path segments.
 */
using System.Collections.Generic;
using BranoMex.SDK.Rodl;

namespace BranoMex.SDK.Server.HttpApi
{
    public interface IApiRouter
    {
        void LoadApiRoutes();
        IApiRoute FindApiRoute(ApiRequestMethod method, IList<string> path);
    }
}
