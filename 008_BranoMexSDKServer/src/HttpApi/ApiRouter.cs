using System;
using System.Collections.Generic;
using System.Linq;

namespace BranoMex.SDK.Server.HttpApi
{
	public class ApiRouter : IApiRouter
	{
		private readonly IApiRouteProvider _provider;
		private IList<IApiRoute> _routes;

		public ApiRouter(IApiRouteProvider provider)
		{
			_provider = provider;
		}

		public void LoadApiRoutes()
		{
			// Reverse ordered routes
			_routes = _provider.GetApiMethodRoutes().OrderByDescending(route => route, new ApiRouteComparer()).ToList();
		}

		public IApiRoute FindApiRoute(ApiRequestMethod method, IList<string> path)
		{
			for (int i = 0; i < _routes.Count; i++)
			{
				var route = _routes[i];
				if (route.RequestMethod != method)
					continue;
				if (IsCorrespondingPath(route.RequestPath, path))
					return route;
			}

			return null;
		}

		private bool IsCorrespondingPath(IList<string> route, IList<string> path)
		{
			// Segment counts must be equal; '*' matches exactly one segment.
			if (route.Count != path.Count)
				return false;

			for (int i = 0; i < route.Count; i++)
			{
				var routeSegment = route[i];
				var pathSegment = path[i];

				if (routeSegment == pathSegment)
					continue;
				if (routeSegment == "*")
					continue;

				return false;
			}

			return true;
		}
	}
}
