/*
 * Base class for a unit of work that keeps the owner object it was constructed with and an
 * optional data connection. Subclasses supply Setup, and callers may assign DataConnection at any
 * time before Done.
 */
using System;
using BranoMex.InternetPack;

namespace BranoMex.SDK
{
    public abstract class AsyncWorker : IAsyncWorker
    {
        protected AsyncWorker(Object owner)
        {
            fOwner = owner;
        }

        public Object Owner
        {
            get { return fOwner; }
        }
        private readonly Object fOwner;

        public abstract void Setup();

        public Connection DataConnection
        {
            get { return fDataConnection; }
            set { fDataConnection = value; }
        }
        private Connection fDataConnection;

        /// <summary>
        /// Disposes the data connection only if one was assigned; a null DataConnection is skipped.
        /// Overrides that add their own cleanup should call this base version so the connection is
        /// still disposed.
        /// </summary>
        public virtual void Done()
        {
            if (fDataConnection != null)
                fDataConnection.Dispose();
        }
    }
}
