/*
 * Callback type receiving a sender and an HttpListenerContext for a request.
 */
using System.Net;

namespace BranoMex.SDK.Server
{
    public delegate void OnHttpSysHttpRequestHandler(object sender, HttpListenerContext context);
}
