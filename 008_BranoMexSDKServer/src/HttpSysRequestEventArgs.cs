/*
 * Event data wrapping an HttpListenerContext. Request and Response read straight from the context
 * on every access, and Handled starts false until a handler sets it.
 */
using System;
using System.Net;

namespace BranoMex.SDK.Server
{
    public class HttpSysRequestEventArgs : EventArgs
    {
        private readonly HttpListenerContext fContext;
        private bool fHandled;

        /// <summary>
        /// A null context is stored without a check, and Request or Response would then throw
        /// NullReferenceException.
        /// </summary>
        public HttpSysRequestEventArgs(HttpListenerContext context)
        {
            fContext = context;
            fHandled = false;
        }

        public HttpListenerContext Context
        {
            get { return fContext; }
        }

        public HttpListenerRequest Request
        {
            get { return fContext.Request; }
        }

        public HttpListenerResponse Response
        {
            get { return fContext.Response; }
        }

        public bool Handled
        {
            get { return fHandled; }
            set { fHandled = value; }
        }
    }
}
