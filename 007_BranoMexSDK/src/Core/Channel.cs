namespace BranoMex.SDK
{
    using System;
    using System.ComponentModel;
    using System.IO;

    /// <summary>
    /// Base of the client and server channels: the events that let a caller see or replace the
    /// raw stream before it is sent and after it is received.
    /// </summary>
    public abstract class Channel : Component, IChannel
    {
        public event EventHandler<StreamEventArgs> BeforeSendStream;
        public event EventHandler<StreamEventArgs> AfterReceiveStream;

        protected virtual void CopyProperties(Channel source)
        {
            BeforeSendStream = source.BeforeSendStream;
            AfterReceiveStream = source.AfterReceiveStream;
        }

        protected bool HasBeforeSendStream
        {
            get { return BeforeSendStream != null; }
        }

        protected bool HasAfterReceiveStream
        {
            get { return AfterReceiveStream != null; }
        }

        /// <summary>A handler may hand back another stream, which then replaces the given one.</summary>
        protected void TriggerBeforeSendStream(ref Stream stream)
        {
            if (BeforeSendStream == null)
                return;
            var args = new StreamEventArgs(stream);
            BeforeSendStream(this, args);
            stream = args.Stream;
        }

        protected void TriggerAfterReceiveStream(ref Stream stream)
        {
            if (AfterReceiveStream == null)
                return;
            var args = new StreamEventArgs(stream);
            AfterReceiveStream(this, args);
            stream = args.Stream;
        }
    }
}
