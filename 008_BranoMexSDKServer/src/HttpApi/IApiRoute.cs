/*
 * Read-only description of one HTTP route binding a service method to a request method, path,
 * parameters and response status.
 */
using System.Collections.Generic;
using System.Net;

namespace BranoMex.SDK.Server.HttpApi
{
    public interface IApiRoute
    {
        string ServiceName { get; }
        string MethodName { get; }
        IList<string> MethodParameters { get; }
        ApiRequestMethod RequestMethod { get; }
        IList<string> RequestPath { get; }
        IList<ApiParameter> RouteParameters { get; }
        HttpStatusCode ResponseCode { get; }
    }
}
