/*
 * Orders routes: shorter paths first, then at the first differing segment a '*' wildcard before
 * any literal, literals ordinally, and identical paths by the request method's enum value.
 */
using System;
using System.Collections.Generic;

namespace BranoMex.SDK.Server.HttpApi
{
	public sealed class ApiRouteComparer : IComparer<IApiRoute>
	{
		// E.g. /a/* is less then /a/b
		public int Compare(IApiRoute x, IApiRoute y)
		{
			if (x.RequestPath.Count != y.RequestPath.Count)
				return x.RequestPath.Count - y.RequestPath.Count;

			for (int i = 0; i < x.RequestPath.Count; i++)
			{
				var xSegment = x.RequestPath[i];
				var ySegment = y.RequestPath[i];

				if (xSegment == ySegment)
					continue;
				if (xSegment == "*")
					return -1;
				if (ySegment == "*")
					return 1;

				return string.Compare(xSegment, ySegment, StringComparison.Ordinal);
			}
			// Same path under two verbs.
			return (int)x.RequestMethod - (int)y.RequestMethod;
		}
	}
}
