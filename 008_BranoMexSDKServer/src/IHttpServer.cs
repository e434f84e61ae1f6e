/*
 * Adds and removes HTTP dispatchers on a server.
 */
namespace BranoMex.SDK.Server
{
  public interface IHttpServer
  {
    void Register(IHttpDispatcher dispatcher);
    void Unregister(IHttpDispatcher dispatcher);
  }
}
