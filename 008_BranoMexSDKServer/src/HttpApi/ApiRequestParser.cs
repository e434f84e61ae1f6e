/*
 * Turns a raw request into the router's path segments and an ApiMessage. ParsePath strips any
 * query string, a leading slash and the configured prefix, then splits the rest into non-empty
 * segments. ParseParameters fills one dictionary from route-mapped path segments, then the query
 * string, then X- headers for the method's parameters, and reads the body only when the request
 * declares it JSON. A query or header name already in the dictionary raises ApiRequestException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server.HttpApi
{
    public class ApiRequestParser : IApiRequestParser
    {
		private const string ExceptionIncorrectApiRequestPath = "Provided request path doesn't match the configured API request prefix";
        private const string ExceptionIncorrectApiRequestParameters = "HTTP API request provides conflicting parameter values for the parameter {0}";

		private const string ContentTypeJson = "application/json";

        /// <summary>
        /// Shared across parsers; reads and writes are locked.
        /// </summary>
        private static IDictionary<string, string> _dashSeparatedParameterNamesCache = new Dictionary<string, string>(256);

        private string _prefix;
        private int _prefixLength;

        public ApiRequestParser()
        {
            _prefix = "";
            _prefixLength = 0;
        }

        public void SetPrefix(string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
            {
                _prefix = "";
                _prefixLength = 0;
                return;
            }

			// One leading slash is dropped so the prefix lines up with paths after their own slash
			// is removed: "/api" and "api" both store "api".
			_prefix = prefix.StartsWith("/") ? prefix.Substring(1) : prefix;
            _prefixLength = _prefix.Length;
        }
		
        public IList<string> ParsePath(string path)
        {
			// An empty path is accepted only when no prefix is set, and then gives zero segments.
			if (string.IsNullOrEmpty(path))
			{
	            if (_prefixLength == 0)
				{
					return new List<string>();
				}

				throw new ApiRequestException(ExceptionIncorrectApiRequestPath);
			}

            // Some channels give the path with its query string (ASP.NET, the socket channel); the
            // query's values are read from IHttpRequest.QueryString.
            var queryStart = path.IndexOf('?');
            if (queryStart > -1)
            {
                path = path.Substring(0, queryStart);
            }

            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }

            // With prefix "/api", "/api/orders/7?x=1" becomes "api/orders/7", then "/orders/7",
            // and finally the segments ["orders", "7"]; a path not starting with "api" throws
            // ApiRequestException.
            if (_prefixLength > 0)
            {
                if (!path.StartsWith(_prefix))
                {
                    throw new ApiRequestException(ExceptionIncorrectApiRequestPath);
                }

                path = path.Substring(_prefixLength);
            }

			var pathParts = path.Split(new [] {'/'}, StringSplitOptions.RemoveEmptyEntries);
			return new List<string>(pathParts);
        }

        public IApiMessage ParseParameters(IApiRoute route, IList<string> path, IHttpRequest request, Stream content)
        {
            var requestParameters = new Dictionary<string, string>();

            // Path values go in first, so a query or header value with the same name is a conflict
            // rather than an override.
            ExtractRequestPathParameters(requestParameters, route.RouteParameters, path);
            ExtractQueryStringParameters(requestParameters, request.QueryString);
            ExtractRequestHeaderParameters(requestParameters, route.MethodParameters, request.Header);

            string jsonContent = null;
			var contentType = request.ContentType;
			// Contains is ordinal and case-sensitive, so "application/json; charset=utf-8"
			// qualifies; otherwise the body is not read and the message gets no JSON.
			if (content != null && !string.IsNullOrEmpty(contentType) && contentType.Contains(ContentTypeJson))
			{
				var buffer = StreamHelpers.StreamToBuffer(content);
				jsonContent = BinHelpers.Utf8StringFromBuffer(buffer);
			}

			return new ApiMessage(route.ServiceName, route.MethodName, requestParameters, jsonContent);
        }

		private void ExtractRequestPathParameters(IDictionary<string, string> parameters, IList<ApiParameter> mappings, IList<string> path)
		{
			if (mappings != null)
			{
				foreach (var mapping in mappings)
				{
					// A mapping index beyond the segment count throws ArgumentOutOfRangeException,
					// and two mappings with the same name make Add throw ArgumentException. Values
					// are URL-decoded, so "%2F" becomes "/" and "+" becomes a space.
					parameters.Add(mapping.Name, HttpUtility.UrlDecode(path[mapping.Mapping]));
				}			
			}
		}

		private void ExtractQueryStringParameters(IDictionary<string, string> parameters, string queryString)
		{
			if (string.IsNullOrEmpty(queryString))
			{
				return;
			}

            // "a=1&b=x%2Fy" gives a = "1" and b = "x/y". Pieces without a name before "=", such as
            // "flag" or "=x", are skipped, and "a=1&a=2" throws because a repeats. Names are not
            // decoded.
            var queryParts = queryString.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var param in queryParts)
			{
                string name, value;
                SplitStringValue(param, out name, out value);

                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }

                if (parameters.ContainsKey(name))
                {
                    throw new ApiRequestException(string.Format(ExceptionIncorrectApiRequestParameters, name));
                }
					
				parameters.Add(name, HttpUtility.UrlDecode(value));
			}
        }
		
		private void ExtractRequestHeaderParameters(IDictionary<string, string> parameters, IList<string> parameterNames, IHttpHeader headers)
		{
			if (headers == null)
			{
				return;
			}

			if (parameterNames != null)
			{
				foreach (var name in parameterNames)
				{
					// For the parameter "OrderId" the exact header "X-OrderId" is tried first,
					// then the form from StringHelpers.ConvertCamelCaseToDashCase. A null value
					// means the header is absent, while an empty value is still added.
					var headerName = "X-" + name;
					
					var value = headers[headerName] ?? headers[GetDashSeparatedHeaderName(headerName)];
                    if (value == null)
					{
						continue;
					}

                    if (parameters.ContainsKey(name))
					{
                        throw new ApiRequestException(string.Format(ExceptionIncorrectApiRequestParameters, name));
					}

					parameters.Add(name, HttpUtility.UrlDecode(value));
                }
			}
		}
		
        private void SplitStringValue(string query, out string name, out string value)
        {
            // Splits at the first "=", so "t=a=b" gives name "t" and value "a=b"; an "=" at
            // position 0, or none at all, gives null for both.
            var index = query.IndexOf("=", StringComparison.Ordinal);
            if (index <= 0)
            {
                name = null;
                value = null;
                return;
            }

            name = query.Substring(0, index);
            value = query.Substring(index + 1, query.Length - index - 1);
        }

        private static string GetDashSeparatedHeaderName(string headerName)
        {
            // Keyed by the lower-case name, so "X-OrderId" and "x-orderid" share one entry holding
            // the conversion of whichever casing arrived first.
            var lowerInvariant = headerName.ToLowerInvariant();

            string dashSeparatedHeaderName;
            lock (_dashSeparatedParameterNamesCache)
            {
                if (_dashSeparatedParameterNamesCache.TryGetValue(lowerInvariant, out dashSeparatedHeaderName))
                {
                    return dashSeparatedHeaderName;
                }

                dashSeparatedHeaderName = StringHelpers.ConvertCamelCaseToDashCase(headerName);
                _dashSeparatedParameterNamesCache[lowerInvariant] = dashSeparatedHeaderName;

                return dashSeparatedHeaderName;
            }
        }
    }
}
