/*
 * Event data carrying a session object, stored without a null check and exposed read-only.
 */
using System;

namespace BranoMex.SDK.Server
{
    public class SessionEventArgs : EventArgs
    {
        private readonly ISession fSession;

        public SessionEventArgs(ISession session)
        {
            fSession = session;
        }

        public ISession Session
        {
            get { return fSession; }
        }
    }
}
