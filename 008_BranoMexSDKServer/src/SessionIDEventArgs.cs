/*
 * Event data carrying only a session ID, stored as a read-only Guid set in the constructor.
 */
using System;

namespace BranoMex.SDK.Server
{
    public class SessionIDEventArgs : EventArgs
    {
        private readonly Guid fSessionID;

        public SessionIDEventArgs(Guid sessionId)
        {
            fSessionID = sessionId;
        }

        public Guid SessionID
        {
            get { return fSessionID; }
        }
    }
}
