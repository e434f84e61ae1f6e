/*
 * Event data pairing a context object, which stays fixed after construction, with a Rodl stream
 * that a handler may read or replace through the public setter.
 */
using System;
using System.IO;

namespace BranoMex.SDK.Server
{
    public class RodlEventArgs : EventArgs
    {
        private object fContext;
        private Stream fRodl;

        public RodlEventArgs(object context, Stream rodl)
        {
            fContext = context;
            fRodl = rodl;
        }

        public object Context
        {
            get { return fContext; }
            private set { fContext = value; }
        }

        public Stream Rodl
        {
            get { return fRodl; }
            set { fRodl = value; }
        }
    }
}
