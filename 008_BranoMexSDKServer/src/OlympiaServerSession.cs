/*
 * Subclass of SerializableSession that only forwards the session ID and new flag.
 */
using System;

namespace BranoMex.SDK.Server
{
    internal class OlympiaServerSession : SerializableSession
    {
        public OlympiaServerSession(Guid sessionId, bool isNew) : base(sessionId, isNew)
        { 
        }
    }
}
