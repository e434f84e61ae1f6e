/*
 * Handles HTTP requests for the paths it accepts, with hooks for activation, deactivation and
 * dispose notification.
 */
using System.IO;

namespace BranoMex.SDK.Server
{
  public interface IHttpDispatcher
  {
    void Activate();
    void Deactivate();
    void Process(IServerChannelInfo context, IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData);
    bool CanHandlePath(string path);
    void NotifyDispose();
  }
}
