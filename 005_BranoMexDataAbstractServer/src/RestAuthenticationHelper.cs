using System;
using System.Collections.Generic;
using System.Threading;
using BranoMex.SDK.Server;

namespace BranoMex.DataAbstract.Server
{
    /// <summary>
    /// Pools released session ids per credential key, so requests with the same credentials can
    /// reuse an authenticated session. Keys idle longer than ten minutes are dropped.
    /// </summary>
    internal sealed class HttpAuthenticationMapping
    {
        private int fCleanupCounter;
        
        private readonly Dictionary<string,HttpAuthenticationMappingEntry> fData;
        private readonly ReaderWriterLock fLock;
        private ISessionManager om;

        /// <summary>
        /// Returns the entry for id and creates it if missing. The reader lock is upgraded for the
        /// insert, and the key is checked again after the upgrade because another thread may add it
        /// while the lock is being upgraded.
        /// </summary>
        private HttpAuthenticationMappingEntry GetMappingEntry(String id)
        {
            this.fLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                HttpAuthenticationMappingEntry tPar;
                if (this.fData.TryGetValue(id, out tPar))
                    return tPar;
                LockCookie lo = this.fLock.UpgradeToWriterLock(Timeout.Infinite);

                try
                {
                    //retry ..
                    if (this.fData.TryGetValue(id, out tPar))
                        return tPar;

                    tPar = new HttpAuthenticationMappingEntry();
                    this.fData.Add(id, tPar);
                    return tPar;
                }
                finally
                {
                    // This must downgrade before the outer finally releases the reader lock. If
                    // the order were swapped, the release would not match the lock actually held.
                    fLock.DowngradeFromWriterLock(ref lo);
                }
            }
            finally
            {
                this.fLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Takes the oldest pooled id, or Guid.Empty when the pool is empty. It also updates
        /// LastUse, so active keys survive Cleanup.
        /// </summary>
        private Guid GetSessionId(String id)
        {
            var ParentStruct = this;
            var tPar = ParentStruct.GetMappingEntry(id);
            Guid res;
            var parent1 = tPar;
            bool monitorTaken = false;
            try
            {
                if (parent1 != null)
                    Monitor.Enter(parent1, ref monitorTaken);
                tPar.LastUse = DateTime.UtcNow;
                if (tPar.Count > 0)
                {
                    res = tPar[0];
                    tPar.RemoveAt(0);
                }
                else
                    res = Guid.Empty;
            }
            finally
            {
                if (monitorTaken)
                    Monitor.Exit(parent1);
            }

            // The counter is not synchronized, so under concurrency Cleanup runs roughly, not
            // exactly, every 101 calls.
            this.fCleanupCounter++;
            if (this.fCleanupCounter > 100)
            {
                this.fCleanupCounter = 0;
                ParentStruct.Cleanup();
            }
            return res;
        }

        public HttpAuthenticationMapping()
        {
            this.fData = new Dictionary<String, HttpAuthenticationMappingEntry>();
            this.fLock = new ReaderWriterLock();
        }

        /// <summary>
        /// Session manager for HTTP authentication module
        /// </summary>
        public ISessionManager SessionManager
        {
            get { return this.om; }
            set { this.om = value; }
        }

        /// <summary>
        /// Keeps popping ids until one still names a live session, discarding expired ones, or the
        /// pool is empty. Empty returns Guid.Empty, meaning the caller must authenticate.
        /// </summary>
        public Guid AcquireGuid(String id)
        {
            var ParentStruct = this;
            while (true)
            {
                Guid sid = ParentStruct.GetSessionId(id);
                if (sid == Guid.Empty)
                    return sid;
                // The explicitly set manager takes precedence over the engine-wide one. If neither
                // exists, every pooled id is discarded.
                var om = this.om ?? BranoMex.SDK.Server.Engine.SessionManager;
                var s = om?.GetExistingSession(sid, false);
                if (s != null)
                {
                    // The session was only looked up to check it is still alive, so it is released
                    // right away.
                    om.ReleaseSession(s);
                    return sid;
                }
            }
        }

        /// <summary>
        /// Returns an id to the pool so that a later AcquireGuid for the same key can reuse it.
        /// </summary>
        public void ReleaseGuid(String id, Guid sessionId)
        {
            var ParentStruct = this;
            var tPar = ParentStruct.GetMappingEntry(id);
            var parent1 = tPar;
            bool monitorTaken = false;
            try
            {
                if (parent1 != null)
                    Monitor.Enter(parent1, ref monitorTaken);
                tPar.LastUse = DateTime.UtcNow;
                tPar.Add(sessionId);
            }
            finally
            {
                if (monitorTaken)
                    Monitor.Exit(parent1);
            }
        }

        /// <summary>
        /// Removes keys unused for over ten minutes, for example a key last used at 12:00 is
        /// removed by a cleanup at 12:11. The writer lock keeps readers out while the dictionary
        /// changes.
        /// </summary>
        public void Cleanup()
        {
            this.fLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                DateTime deadline = DateTime.UtcNow.AddMinutes(-10);
                // Keys are collected first, because removing entries while enumerating a
                // Dictionary throws.
                var remove = new LinkedList<String>();
                if (this.fData != null)
                {
                    foreach (var keyValuePair in this.fData)
                    {
                        if (keyValuePair.Value.LastUse < deadline)
                            remove.AddLast(keyValuePair.Key);
                    }
                }
                if (remove != null)
                {
                    foreach (var s in remove)
                    {
                        this.fData.Remove(s);
                    }
                }


            }
            finally
            {
                this.fLock.ReleaseWriterLock();
            }
        }
    }

    /// <summary>
    /// The list of pooled ids plus its last access time; callers must lock the instance before
    /// touching it.
    /// </summary>
    internal sealed class HttpAuthenticationMappingEntry : List<Guid>
    {
        private DateTime lastUse;


        public DateTime LastUse
        {
            get { return this.lastUse; }
            set { this.lastUse = value; }
        }

        public HttpAuthenticationMappingEntry(int capacity)
            : base(capacity)
        {
        }

        public HttpAuthenticationMappingEntry(IEnumerable<Guid> collection)
            : base(collection)
        {
        }

        public HttpAuthenticationMappingEntry()
        {
        }

    }
}
