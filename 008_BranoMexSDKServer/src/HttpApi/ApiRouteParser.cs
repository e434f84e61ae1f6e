/*
 * Turns a route declaration's text into an ApiRoute. The verb string is converted, the path is
 * split on '/', each "{name}" segment becomes a '*' slot plus an ApiParameter holding its name and
 * segment index, and the status text is parsed with a fallback to OK. Empty paths and repeated
 * parameter names raise ApiRouteException.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace BranoMex.SDK.Server.HttpApi
{
	public class ApiRouteParser : IApiRouteParser
	{
		private const string ExceptionDuplicatedParameterName = "Duplicated parameter name: {0}";
		private const string ExceptionEmptyMethodRoute = "Empty API method route";

		private bool IsParameterName(string value)
		{
			// At least one character must sit between the braces, so "{}" stays a literal segment.
			if (value.Length < 3)
				return false;
			return value[0] == '{' && value[value.Length - 1] == '}';
		}

		private string ExtractParameterName(string value)
		{
			return value.Substring(1, value.Length - 2);
		}

		private bool ValidateParameterName(string parameterName, List<ApiParameter> parameters)
		{
			if (parameters != null)
				foreach (var p in parameters)
					if (parameterName == p.Name)
						return false;
			return true;
		}

		private void ParseRequestPath(string requestPath, List<string> path, List<ApiParameter> parameters)
		{
			if (String.IsNullOrEmpty(requestPath))
				throw new ApiRouteException(ExceptionEmptyMethodRoute);

			// Empty pieces are dropped, so "/users/{id}/orders" gives "users", "*", "orders" with
			// parameter id at index 1, while "///" gives no elements and is rejected below.
			var elementArray = requestPath.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
			if (elementArray.Length == 0)
				throw new ApiRouteException(ExceptionEmptyMethodRoute);
			for (int i = 0; i < elementArray.Length; i++)
			{
				var element = elementArray[i];
				if (IsParameterName(element))
				{
					var parameterName = ExtractParameterName(element);
					// Linear scan over the parameters added so far; "/{a}/{a}" fails on the second
					// segment.
					if (!ValidateParameterName(parameterName, parameters))
						throw new ApiRouteException(String.Format(ExceptionDuplicatedParameterName, parameterName));
					parameters.Add(new ApiParameter(parameterName, i));
					path.Add("*");
				}
				else
				{
					path.Add(element);
				}
			}
		}

		private HttpStatusCode ParseHttpStatusCode(string value)
		{
			int code;
			if (!Int32.TryParse(value, out code))
				return HttpStatusCode.OK;

			// Non-numeric text and numbers that are not a defined HttpStatusCode member, such as
			// "999", both fall back to OK.
			return Enum.IsDefined(typeof(HttpStatusCode), code) ? (HttpStatusCode)code : HttpStatusCode.OK;
		}

		public IApiRoute Parse(string serviceName, string methodName, IList<string> methodParameters,
			string requestMethod, string requestPath, string responseCode)
		{
			// Parse request method
			var method = ApiRequestMethodConverter.Convert(requestMethod);
			// Parse path
			var path = new List<string>();
			var routeParameters = new List<ApiParameter>();
			ParseRequestPath(requestPath, path, routeParameters);
			// Parse code
			var code = ParseHttpStatusCode(responseCode);
			return new ApiRoute(serviceName, methodName, methodParameters, method, path, routeParameters, code);
		}
	}
}
