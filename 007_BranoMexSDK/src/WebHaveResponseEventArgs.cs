/*
 * Extends the request event data with a WebResponse, so handlers get the request and the response
 * from one object.
 */
using System.Net;

namespace BranoMex.SDK
{
	public class WebHaveResponseEventArgs : WebHaveRequestEventArgs
	{
    private readonly WebResponse fResponse;
    public WebHaveResponseEventArgs(WebRequest request, WebResponse response) : base(request)
    {
      fResponse = response;
    }

    public WebResponse Response
    {
      get { return fResponse; }
    }
	}
}
