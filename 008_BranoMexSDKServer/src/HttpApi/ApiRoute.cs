/*
 * Holds one HTTP API route: the service and method it calls, the verb, the path as segments with
 * '*' marking a parameter slot, those parameters, and the status code to answer with. The path and
 * parameter lists are exposed read-only, while the method parameter list is kept as passed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace BranoMex.SDK.Server.HttpApi
{
	public sealed class ApiRoute : IApiRoute
	{
		public ApiRoute(string serviceName, string methodName, IList<string> methodParameters, 
			ApiRequestMethod requestMethod, IList<string> requestPath, IList<ApiParameter> routeParameters, HttpStatusCode responseCode)
		{
			ServiceName = serviceName;
			MethodName = methodName;
			MethodParameters = methodParameters;
			RequestMethod = requestMethod;
			// ReadOnlyCollection wraps the given list without copying, so later changes to the
			// caller's list still show through.
			RequestPath = new ReadOnlyCollection<string>(requestPath);
			RouteParameters = new ReadOnlyCollection<ApiParameter>(routeParameters);
			ResponseCode = responseCode;
		}

		public string ServiceName { get; private set; }

		public string MethodName { get; private set; }

		public IList<string> MethodParameters { get; private set; }

		public ApiRequestMethod RequestMethod { get; private set; }

		public IList<string> RequestPath { get; private set; }

		public IList<ApiParameter> RouteParameters { get; private set; }

		public HttpStatusCode ResponseCode { get; private set; }
	}
}
