using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using BranoMex.SDK.Exceptions;

#if !__MonoCS__
using System.Drawing;
#endif

namespace BranoMex.SDK.Server
{
    [ToolboxBitmap(typeof (SessionManager), "Glyphs.MemorySessionManager.bmp")]
    public class MemorySessionManager : SessionManager
    {
        private const int DEFAULT_LOCK_TIMEOUT = 10000;

        private readonly IDictionary<Guid, ISession> fSessions;
        private readonly ReaderWriterLock fLock;
        private int fMaxSessions;

        public MemorySessionManager() : this(true) {}

        protected MemorySessionManager(bool register) : base(register, true)
        {
            fSessions = new Dictionary<Guid, ISession>(128);
            fLock = new ReaderWriterLock();
        }

        #region Constructor Overload to take Container

        public MemorySessionManager(IContainer container) : this(true)
        {
            container.Add(this);
        }

        #endregion
        #region Properties
        
        [Category("SessionManager")]
        [DefaultValue(0)]
        public int MaxSessions
        {
            get { return fMaxSessions; }
            set { fMaxSessions = value; }
        }

        public override bool IsOutOfProcess
        {
            get { return false; }
        }
        #endregion

        #region Methods

        public override void ReleaseSession(ISession session)
        {
            if (session.Disposed)
                DestroySession(session);
            else
                session.Touch();
        }

        protected override void InternalDestroySession(Guid sessionId)
        {
            fLock.AcquireWriterLock(DEFAULT_LOCK_TIMEOUT);
            try
            {
                fSessions.Remove(sessionId);
            }
            finally
            {
                fLock.ReleaseWriterLock();
            }
        }

        protected override ISession LocateExistingSession(Guid sessionId, bool updateTime)
        {
            fLock.AcquireReaderLock(DEFAULT_LOCK_TIMEOUT);
            try
            {
                ISession ses;
                fSessions.TryGetValue(sessionId, out ses);
                if (ses != null && updateTime)
                    ses.Touch();
                return ses;
            }
            finally
            {
                fLock.ReleaseReaderLock();
            }
        }

        protected override ISession CreateNewSession(Guid sessionId)
        {
            if (fMaxSessions > 0 && SessionCount >= fMaxSessions)
                throw new SessionLimitException();

            var session = new MemorySession(sessionId, Timeout);
            
            TriggerOnSessionCreated(new SessionEventArgs(session));

            fLock.AcquireWriterLock(DEFAULT_LOCK_TIMEOUT);
            try
            {
                fSessions.Add(sessionId, session);
            }
            finally
            {
                fLock.ReleaseWriterLock();
            }
            return session;
        }

        protected override int SessionCount
        {
            get { return fSessions.Count; }
        }


        public override IList<Guid> GetAllSessions()
        {
            fLock.AcquireReaderLock(DEFAULT_LOCK_TIMEOUT);
            try
            {
                return new List<Guid>(fSessions.Keys);
            }
            finally
            {
                fLock.ReleaseReaderLock();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override void ExpireSessions()
        {
            fLock.AcquireWriterLock(DEFAULT_LOCK_TIMEOUT);
            try
            {
                var expiredSessions = new List<Guid>(fSessions.Count/2);
                // build list with expired sessions
                if (fSessions != null)
                    foreach (var p in fSessions)
                    {
                        var key = p.Key;
                        var session = p.Value;
                        if (!session.Expired)
                            continue;

                        TriggerOnSessionExpired(new SessionEventArgs(session));

                        session.Dispose();

                        expiredSessions.Add(key);
                    }
                for (int i = 0; i < expiredSessions.Count; i++)
                    DestroySession(expiredSessions[i]);
            }
            finally
            {
                fLock.ReleaseWriterLock();
            }
        }
        #endregion

    }
}
