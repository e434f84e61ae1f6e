
/*
 * Declares how API security is written to an OpenAPI serializer, both server-wide and per service
 * method.
 */
namespace BranoMex.SDK.Server.HttpApi
{
    public interface IApiSecurityDefinition
    {
        void DescribeServerSecurity(IOpenApiSerializer serializer);
        void DescribeMethodSecurity(IOpenApiSerializer serializer, string serviceName, string methodName);
    }
}
