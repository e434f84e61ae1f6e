/*
 * Returns the class factory used for a named service.
 */
namespace BranoMex.SDK.Server
{
  public interface IServiceManagerExtender
  {
    IClassFactory GetClassFactory(string serviceName);
  }
}
