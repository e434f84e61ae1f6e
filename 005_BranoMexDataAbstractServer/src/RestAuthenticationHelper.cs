/*
 * Keeps, for each string key, a queue of session ids that can be handed out again. ReleaseGuid
 * appends an id to the key's queue. AcquireGuid takes ids from the front until it finds one whose
 * session still exists, and returns Guid.Empty when the queue runs out. A ReaderWriterLock guards
 * the dictionary, while each queue is locked on its own with Monitor. Every 101st GetSessionId
 * call also runs Cleanup, which drops queues unused for more than ten minutes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BranoMex.SDK.Server;

namespace BranoMex.DataAbstract.Server
{
    internal sealed class HttpAuthenticationMapping
    {
        /// <summary>
        /// Counts GetSessionId calls and is reset to zero once it passes 100.
        /// </summary>
        private int fCleanupCounter;
        
        private readonly Dictionary<string,HttpAuthenticationMappingEntry> fData;
        private readonly ReaderWriterLock fLock;
        private ISessionManager fSessionManager;

        private HttpAuthenticationMappingEntry GetMappingEntry(String id)
        {
            this.fLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                HttpAuthenticationMappingEntry entry;
                if (this.fData.TryGetValue(id, out entry))
                    return entry;
                // Upgrading can let another thread take the writer lock first, so the key is
                // checked again before a new entry is added.
                LockCookie cookie = this.fLock.UpgradeToWriterLock(Timeout.Infinite);

                try
                {
                    //retry ..
                    if (this.fData.TryGetValue(id, out entry))
                        return entry;

                    entry = new HttpAuthenticationMappingEntry();
                    this.fData.Add(id, entry);
                    return entry;
                }
                finally
                {
                    // Downgrading restores the reader lock so that the outer finally can release
                    // it.
                    fLock.DowngradeFromWriterLock(ref cookie);
                }
            }
            finally
            {
                this.fLock.ReleaseReaderLock();
            }
        }

        private Guid GetSessionId(String id)
        {
            var entry = this.GetMappingEntry(id);
            Guid res;
            bool monitorTaken = false;
            try
            {
                if (entry != null)
                    Monitor.Enter(entry, ref monitorTaken);
                // Updating LastUse keeps this entry from being removed by Cleanup for the next ten
                // minutes.
                entry.LastUse = DateTime.UtcNow;
                if (entry.Count > 0)
                {
                    // Ids leave from the front, so the oldest released id is reused first.
                    res = entry[0];
                    entry.RemoveAt(0);
                }
                else
                    res = Guid.Empty;
            }
            finally
            {
                if (monitorTaken)
                    Monitor.Exit(entry);
            }

            this.fCleanupCounter++;
            if (this.fCleanupCounter > 100)
            {
                this.fCleanupCounter = 0;
                this.Cleanup();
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
            get { return this.fSessionManager; }
            set { this.fSessionManager = value; }
        }

        public Guid AcquireGuid(String id)
        {
            while (true)
            {
                // Each call removes one id from the queue; ids whose session is gone are dropped
                // and the loop tries the next one.
                Guid sid = this.GetSessionId(id);
                if (sid == Guid.Empty)
                    return sid;
                // Falls back to the engine-wide session manager when none was assigned.
                var sessionManager = this.fSessionManager ?? BranoMex.SDK.Server.Engine.SessionManager;
                var s = sessionManager?.GetExistingSession(sid, false);
                if (s != null)
                {
                    // The session was fetched only to prove that it exists, so it is released
                    // straight away.
                    sessionManager.ReleaseSession(s);
                    return sid;
                }
            }
        }

        public void ReleaseGuid(String id, Guid sessionId)
        {
            var entry = this.GetMappingEntry(id);
            bool monitorTaken = false;
            try
            {
                if (entry != null)
                    Monitor.Enter(entry, ref monitorTaken);
                entry.LastUse = DateTime.UtcNow;
                entry.Add(sessionId);
            }
            finally
            {
                if (monitorTaken)
                    Monitor.Exit(entry);
            }
        }

        public void Cleanup()
        {
            this.fLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // Entries whose LastUse is more than ten minutes before now are removed.
                DateTime deadline = DateTime.UtcNow.AddMinutes(-10);
                var remove = new LinkedList<String>();
                if (this.fData != null)
                {
                    // Keys are collected first because removing from a Dictionary while
                    // enumerating it throws.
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
    /// A queue of session ids for one key, together with the time it was last read or written.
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
