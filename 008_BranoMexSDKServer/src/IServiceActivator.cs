/*
 * Creates a new service instance.
 */
namespace BranoMex.SDK.Server
{
  public interface IServiceActivator
  {
    IROService CreateInstance();
  }
}
