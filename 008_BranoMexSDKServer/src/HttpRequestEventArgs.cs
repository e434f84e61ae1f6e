/*
 * Event data for an HTTP request on a connection that may be null. The request and response are
 * fixed at construction, and Handled starts false for a handler to set when it deals with the
 * request.
 */
namespace BranoMex.SDK.Server
{
    public class HttpRequestEventArgs : ConnectionEventArgs
    {
        private readonly HttpServerRequest fRequest;
        private readonly HttpServerResponse fResponse;
        private bool fHandled;

        public HttpRequestEventArgs(Connection? connection, HttpServerRequest request, HttpServerResponse response) : base(connection)
        {
            fRequest = request;
            fResponse = response;
            fHandled = false;
        }

        public HttpServerRequest Request
        {
            get { return fRequest; }
        }

        public HttpServerResponse Response
        {
            get { return fResponse; }
        }

        public bool Handled
        {
            get { return fHandled; }
            set { fHandled = value; }
        }
    }
}
