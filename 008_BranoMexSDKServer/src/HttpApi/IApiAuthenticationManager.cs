/*
 * Reads session data from an incoming request and writes session data onto the response.
 */
namespace BranoMex.SDK.Server.HttpApi
{
  public interface IApiAuthenticationManager
  {
    IApiSession ReadAuthenticationInfo(IHttpRequest request);
    void WriteAuthenticationInfo(IHttpResponse response, IApiMessage responseData, IApiSession sessionData);
  }
}
