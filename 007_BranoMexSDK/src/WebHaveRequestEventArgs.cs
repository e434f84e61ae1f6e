/*
 * Event data holding one WebRequest, set at construction and read-only; WebHaveResponseEventArgs
 * builds on it.
 */
using System.Net;

namespace BranoMex.SDK
{
  public class WebHaveRequestEventArgs : System.EventArgs
  {
    private readonly WebRequest fRequest;

    public WebHaveRequestEventArgs(WebRequest request)
    {
      fRequest = request;
    }

    public WebRequest Request
    {
      get { return fRequest; }
    }
  }
}
