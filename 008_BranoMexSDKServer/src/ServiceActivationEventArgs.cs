/*
 * Event data carrying a session ID for service activation; the private setter is never called, so
 * the ID stays as passed in.
 */
using System;

namespace BranoMex.SDK.Server
{
    public class ServiceActivationEventArgs : EventArgs
    {
        private Guid fSessionID;

        public ServiceActivationEventArgs(Guid sessionId)
        {
            fSessionID = sessionId;
        }

        public Guid SessionID
        {
            get { return fSessionID; }
            private set { fSessionID = value; }
        }
    }
}
