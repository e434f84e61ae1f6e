/*
 * Builds the route list from the RODL description. Each operation of every service's default
 * interface is visited; only those with a non-empty HttpApiPath attribute become routes, with the
 * verb defaulting to POST and the result code to 200. An operation whose parameters carry any flag
 * other than plain input or result is rejected, and parser failures are rethrown naming the
 * service and method.
 */
using System;
using System.Collections.Generic;
using BranoMex.SDK.Rodl;

namespace BranoMex.SDK.Server.HttpApi
{
	public sealed class ApiRouteProvider : IApiRouteProvider
	{
		private const string ExceptionInvalidApiMethodRoute =
			"Cannot parse HTTP API route for the method {0}.{1}";

		private const string ExceptionUnsupportedParameterType =
			"Method {0}.{1} cannot be exposed via HTTP API. In and InOut parameters are not allowed";

		private const string AttributeApiPath = "HttpApiPath";

		private const string AttributeApiMethod = "HttpApiMethod";

		private const string AttributeApiResponseCode = "HttpApiResult";

		private const string DefaultApiMethod = "POST";

		private const string DefaultApiResponseCode = "200";

		private readonly IApiRodlProvider _provider;
		private readonly IApiRouteParser _parser;

		public ApiRouteProvider(IApiRodlProvider provider, IApiRouteParser parser)
		{
			_provider = provider;
			_parser = parser;
		}

		public IEnumerable<IApiRoute> GetApiMethodRoutes()
		{
			List<IApiRoute> routes = new List<IApiRoute>();
			var rodl = _provider.GetRodl();
			var services = rodl.Services;
			if (services != null)
				foreach (RodlService s in services)
				{
					var interfaces = s.DefaultInterface.Items;
					if (interfaces != null)
						foreach (RodlOperation o in interfaces)
						{
							ExtractRoute(s, o, routes);
						}
				}
			return routes;
		}

		private bool ValidateOperationParameters(RodlOperation operation)
		{
			var parameters = operation.Items;
			if (parameters != null)
				foreach (RodlParameter p in parameters)
				{
					// Only Default and IsResult flags pass; any other flag makes the whole
					// operation unexposable.
					if (p.ParamFlag != ParamFlags.Default &&
					    p.ParamFlag != ParamFlags.IsResult)
						return false;
				}
			return true;
		}

		private IList<string> GetMethodParameterNames(RodlOperation operation)
		{
			// The operation's item count is only an initial capacity; the list may end up shorter.
			IList<string> list = new List<string>(operation.Count);
			var parameters = operation.Items;
			if (parameters != null)
				foreach (RodlParameter p in parameters)
				{
					// Only Default-flagged parameters are collected, so the result parameter is
					// left out and declaration order is kept.
					if (p.ParamFlag != ParamFlags.Default)
						continue;
					list.Add(p.Name);
				}
			return list;
		}

		private void ExtractRoute(RodlService service, RodlOperation operation, List<IApiRoute> routes)
		{
			var method = operation.CustomAttributes[AttributeApiMethod];
			var path = operation.CustomAttributes[AttributeApiPath];
			var code = operation.CustomAttributes[AttributeApiResponseCode];
			// Check for path
			if (String.IsNullOrEmpty(path))
				return;

			// Default values
			if (method == null)
				method = DefaultApiMethod;
			if (String.IsNullOrEmpty(code))
				code = DefaultApiResponseCode;

			// Validate parameters
			if (!ValidateOperationParameters(operation))
				throw new ApiRouteException(String.Format(ExceptionUnsupportedParameterType,
					service.Name, operation.Name));
			try
			{
				var methodParameters = GetMethodParameterNames(operation);
				var route = _parser.Parse(service.Name, operation.Name, methodParameters, method, path, code);
				routes.Add(route);
			}
			catch (ApiRouteException x)
			{
				// The parser's exception is kept as the inner exception for its specific cause.
				throw new ApiRouteException(
					String.Format(ExceptionInvalidApiMethodRoute, service.Name, operation.Name),
					x);
			}
		}
	}
}
