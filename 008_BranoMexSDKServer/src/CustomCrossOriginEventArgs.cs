/*
 * Event data for a cross-origin request: the request's Origin is fixed at construction, while the
 * header switch and the allowed origin, methods, headers and max age start from the supplied
 * defaults and can be changed by a handler.
 */
using System;

namespace BranoMex.SDK.Server
{
    public class CustomCrossOriginEventArgs : EventArgs
    {
        private string fOrigin;
        private bool fSendCrossOriginHeader;
        private string fAllowedOrigin;
        private string fAllowedMethods;
        private string fAllowedHeaders;
        private int fMaxAge;

        /// <summary>
        /// Each allowed value is seeded from its default parameter, so the caller's defaults pass
        /// through unchanged if no handler writes to the properties.
        /// </summary>
        public CustomCrossOriginEventArgs(string origin,
            string defaultOrigin, string defaultMethods, string defaultHeaders,
            int defaultMaxAge)
        {
            fOrigin = origin;
            // The cross-origin header is sent by default; a handler must set SendCrossOriginHeader
            // to false to suppress it.
            fSendCrossOriginHeader = true;
            fAllowedOrigin = defaultOrigin;
            fAllowedMethods = defaultMethods;
            fAllowedHeaders = defaultHeaders;
            fMaxAge = defaultMaxAge;
        }
    
        public string Origin
        { 
            get { return fOrigin; }
            // The setter is private and the constructor writes the field directly, so Origin never
            // changes after construction.
            private set { fOrigin = value; } 
        }

        public bool SendCrossOriginHeader
        {
            get { return fSendCrossOriginHeader; }
            set { fSendCrossOriginHeader = value; } 
        }

        public string AllowedOrigin
        {
            get { return fAllowedOrigin; }
            set { fAllowedOrigin = value; }
        }

        public string AllowedMethods
        {
            get { return fAllowedMethods; }
            set { fAllowedMethods = value; }
        }

        public string AllowedHeaders
        {
            get { return fAllowedHeaders; }
            set { fAllowedHeaders = value; }
        }

        public int AccessControlMaxAge
        {
            get { return fMaxAge; }
            set { fMaxAge = value; }
        }
    }
}
