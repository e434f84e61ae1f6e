using System;

namespace BranoMex.SDK.Server.HttpApi
{
	/// <summary>
	/// IApiAuthenticationManager implementation not supporting any security - default always
	/// </summary>
	public sealed class ApiDefaultAuthenticationManager : IApiAuthenticationManager, IApiSecurityDefinition
	{
		public void DescribeMethodSecurity(IOpenApiSerializer serializer, string serviceName, string methodName)
		{
			// Nothing to process
		}

		public void DescribeServerSecurity(IOpenApiSerializer serializer)
		{
			// Nothing to process
		}

		public IApiSession ReadAuthenticationInfo(IHttpRequest request)
		{
			return new ApiSimpleSession(Guid.Empty);
		}

		public void WriteAuthenticationInfo(IHttpResponse response, IApiMessage responseData, IApiSession sessionData)
		{
			// Nothing to process
		}
	}
}
