/*
 * Keeps a session's named values in a Hashtable, with UTC creation and last-access times and a
 * timeout in seconds. The session counts as expired once it is disposed or its last access is
 * older than the timeout. Dispose only sets a flag, after which the setter throws
 * SessionDisposedException while reads, Remove and Touch keep working. Roles live in the same
 * table under the reserved key "___Roles", so they show up in Names and Count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BranoMex.SDK.Exceptions;

namespace BranoMex.SDK.Server
{
    public class MemorySession : ISession
    {
        private readonly Guid fSessionId;
        private readonly DateTime fCreated;
        private DateTime fLastAccessed;
        /// <summary>
        /// Seconds, as the Expired check passes it to AddSeconds.
        /// </summary>
        private int fTimeout;
        private bool fDisposed;

        private readonly Hashtable fValues;

        public MemorySession(Guid sessionId, int timeout)
        {
            fSessionId = sessionId;
            fTimeout = timeout;
            fCreated = DateTime.UtcNow;
            fLastAccessed = fCreated;

            fValues = new Hashtable();
        }

        public void Dispose()
        {
            fDisposed = true;
        }

        public object this[String name]
        {
            // An unknown name yields null, and reads still work after Dispose.
            get { return fValues[name]; }
            set
            {
                if (fDisposed)
                    throw new SessionDisposedException();
                fValues[name] = value;
            }
        }

        #region Generic session members

        public ReadOnlyCollection<string> Names
        {
            get
            {
                var result = new List<string>();
                var list = fValues.Keys;
                if (list != null)
                    foreach (object o in list)
                        result.Add(o as string);
                return new ReadOnlyCollection<string>(result);
            }
        }

        public String[] Roles
        {
            get
            {
                // Falls back to the shared empty array when no roles are stored or the stored
                // value is not a string array.
                return (((ISession) this)["___Roles"] as String[]) ?? SessionRolesHelper.EmptyStringArray;
            }
            set
            {
                ((ISession) this)["___Roles"] = value;
            }
        }


        public int Count
        {
            get { return fValues.Count; }
        }

        public DateTime Created
        {
            get { return fCreated; }
        }

        public DateTime LastAccessed
        {
            get { return fLastAccessed; }
        }

        public int Timeout
        {
            get { return fTimeout; }
            set { fTimeout = value; }
        }

        public Boolean Expired
        {
            // Example: with a timeout of 600 and a last access at 10:00:00, the session is expired
            // at 10:10:01. A timeout of 0 expires it as soon as the clock moves past the last
            // access.
            get { return fDisposed || (fLastAccessed < DateTime.UtcNow.AddSeconds(-fTimeout)); }
        }

        public Boolean Disposed
        {
            get { return fDisposed; }
        }

        public Guid SessionID
        {
            get { return fSessionId; }
        }

        public void Remove(String name)
        {
            fValues.Remove(name);
        }

        public void Touch()
        {
            // Resets the expiry window; it does not check the disposed flag.
            fLastAccessed = DateTime.UtcNow;
        }
        #endregion
    }
}
