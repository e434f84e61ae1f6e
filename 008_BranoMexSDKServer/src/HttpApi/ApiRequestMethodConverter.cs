/*
 * Maps HTTP method names to ApiRequestMethod by an exact, case-sensitive match on GET, POST, PUT
 * and DELETE, so "get" or "PATCH" fail.
 */
using System;

namespace BranoMex.SDK.Server.HttpApi
{
	internal static class ApiRequestMethodConverter
	{
		private const string ExceptionUnsupportedHttpMethod = "Unsupported HTTP method name: {0}";

		public static bool TryConvert(string value, out ApiRequestMethod method)
		{
			switch (value)
			{
				case "GET":
					method = ApiRequestMethod.Get;
					return true;
				case "POST":
					method = ApiRequestMethod.Post;
					return true;
				case "PUT":
					method = ApiRequestMethod.Put;
					return true;
				case "DELETE":
					method = ApiRequestMethod.Delete;
					return true;
			}

			method = ApiRequestMethod.Unknown;
			return false;
		}

		/// <summary>
		/// Throwing variant: an unsupported name raises InvalidCastException naming the value,
		/// where TryConvert returns false with Unknown.
		/// </summary>
		public static ApiRequestMethod Convert(string value)
		{
			ApiRequestMethod result;
			if (TryConvert(value, out result))
			{
				return result;
			}

			throw new InvalidCastException(string.Format(ExceptionUnsupportedHttpMethod, value));
		}
	}
}
