/*
 * Event data for an asynchronous HTTP request: the base class keeps the connection, which may be
 * null, and this class adds a read-only async context.
 */
namespace BranoMex.SDK.Server
{
    public class AsyncHttpRequestEventArgs : ConnectionEventArgs
    {
        private readonly AsyncHttpContext fContext;

        public AsyncHttpRequestEventArgs(Connection? connection, AsyncHttpContext context) : base(connection)
        {
            fContext = context;
        }

        public AsyncHttpContext Context
        {
            get { return fContext; }
        }
    }
}
