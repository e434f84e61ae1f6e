/*
 * Carries the session identity in an "Access-Token" header holding a GUID and describes that
 * scheme for OpenAPI. Reading yields a fresh random session when the header is missing, empty or
 * the empty GUID, and throws SessionNotFoundException when the text does not parse as a GUID.
 * Writing sets the token and lists its header name in Access-Control-Expose-Headers so
 * cross-origin clients can read it.
 */
using System;
using BranoMex.SDK.Exceptions;

namespace BranoMex.SDK.Server.HttpApi
{
	public class ApiSimpleAuthenticationManager : IApiAuthenticationManager, IApiSecurityDefinition
	{
		private const string HttpHeaderAccessToken = "Access-Token";
		private const string HttpHeaderAccessControl = "Access-Control-Expose-Headers";

		public IApiSession ReadAuthenticationInfo(IHttpRequest request)
		{
			var header = request.Header;
			var token = header == null
				? null
				: request.Header[HttpHeaderAccessToken];
			if (string.IsNullOrEmpty(token))
				return new ApiSimpleSession(Guid.NewGuid());
			try
			{
				var tokenId = new Guid(token);
				var sessionId = tokenId == Guid.Empty ? Guid.NewGuid() : tokenId;
				return new ApiSimpleSession(sessionId);
			}
			catch (FormatException)
			{
				throw new SessionNotFoundException();
			}
		}

		public void WriteAuthenticationInfo(IHttpResponse response, IApiMessage responseData, IApiSession sessionInfo)
		{
			// No token is written for a session with the empty GUID.
			if (sessionInfo.SessionId == Guid.Empty)
				return;

			var accessToken = sessionInfo.SessionId.ToString();
			var header = response.Header;
			if (header != null)
			{
				header[HttpHeaderAccessToken] = accessToken;
				var accessHeaders = header[HttpHeaderAccessControl];
				// Existing exposed headers are kept, e.g. "X-A" becomes "X-A, Access-Token".
				accessHeaders = String.IsNullOrEmpty(accessHeaders) ? "" : accessHeaders + ", ";
				header[HttpHeaderAccessControl] = accessHeaders + HttpHeaderAccessToken;
			}
		}

		public void DescribeServerSecurity(IOpenApiSerializer serializer)
		{
			// Declares an apiKey scheme named Bearer read from the Access-Token header.
			serializer.BeginSection("securityDefinitions");
			serializer.BeginSection("Bearer");
			serializer.WriteString("type", "apiKey");
			serializer.WriteString("name", HttpHeaderAccessToken);
			serializer.WriteString("in", "header");
			serializer.EndSection();
			serializer.EndSection();
		}

		public void DescribeMethodSecurity(IOpenApiSerializer serializer, string serviceName, string methodName)
		{
			serializer.BeginList("security");
			serializer.BeginListItem();
			// Each method requires the Bearer scheme with an empty scope list.
			serializer.BeginList("Bearer");
			serializer.EndList();
			serializer.EndListItem();
			serializer.EndList();
		}
	}
}
