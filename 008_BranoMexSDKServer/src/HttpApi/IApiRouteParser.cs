/*
 * Declares a parser turning a method's textual request method, path and response code into an
 * IApiRoute.
 */
using System.Collections.Generic;

namespace BranoMex.SDK.Server.HttpApi
{
    public interface IApiRouteParser
    {
        IApiRoute Parse(string serviceName, string methodName, IList<string> methodParameters, string requestMethod, string requestPath, string responseCode);
    }
}
