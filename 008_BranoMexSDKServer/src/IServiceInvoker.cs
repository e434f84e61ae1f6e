/*
 * Looks up the invoker delegate for a service method by name.
 */
namespace BranoMex.SDK.Server
{
  public interface IServiceInvoker
  {
    ServiceMethodInvoker GetMethodInvoker(string methodName);
  }
}
