/*
 * Holds the server-side pieces of a super channel: per-client HTTP connection state, the responses
 * queued for a client, a TCP server that creates channel workers, and a dispatcher that drains a
 * TCP client's message queue. Both DispatchEvents loops work the same way. They pop one message
 * under the queue lock and send it. A message that is too large is dropped, and any other failure
 * puts the message back on the queue before the exception propagates. A SuperChannelException that
 * reaches the outer handler silently ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using BranoMex.SDK.Http;
using BranoMex.InternetPack.Http;

namespace BranoMex.SDK.Server
{
    /// <summary>
    /// Per-client state for the HTTP super channel: the session and connection ids, pending
    /// responses, waiting requests and the socket. DispatchEvents pushes queued events to the
    /// client through the owning channel.
    /// </summary>
    public class SuperHttpServerConnection : IDisposable, IEventDispatcher
    {
        private readonly SuperHttpServerChannel fServer;
        /// <summary>
        /// Counter for outgoing event ids; DispatchEvents keeps it negative.
        /// </summary>
        private int fEventId;
        private bool fDisposed;
        /// <summary>
        /// Read and written only through LastTalk; this class never updates it itself.
        /// </summary>
        private long fLastTalk;
        private readonly Queue<SuperHttpServerResponse> fResponseQueue;
        private readonly Queue<WaitingConnection> fWaitingConnections;
        private Socket fAssociatedSocket;
        private int fRemoteMaxPackageLength;
        private Guid fConnectionId;
        private Guid fSessionId;

        #region Construction

        public SuperHttpServerConnection(SuperHttpServerChannel server)
        {
            fResponseQueue = new Queue<SuperHttpServerResponse>();
            // Starts with room for four entries; the queue grows if more requests wait.
            fWaitingConnections = new Queue<WaitingConnection>(4);
            fServer = server;
            fDisposed = false;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Returns the session id, not the connection id.
        /// </summary>
        public Guid ClientId
        {
            get
            {
                return this.fSessionId;
            }
        }

        /// <summary>
        /// Sends every message currently in the queue as a separate package and returns once the
        /// queue is empty or a SuperChannelException stops the loop.
        /// </summary>
        public void DispatchEvents(IMessageQueue queue)
        {
            Stream stream = null;
            int eventId;
            try
            {
                while(true)
                {
                    try
                    {
                        try
                        {
                            queue.Lock();
                            stream = queue.Count > 0 ? queue.PopMessage() : null;
                            // The break leaves the inner try, so the finally still unlocks the
                            // queue before the loop exits.
                            if (stream == null)
                                break;
                            // The ids count down from -1: starting at 0 the first event gets -1,
                            // the next -2, and so on. In an unchecked context, decrementing
                            // int.MinValue wraps to int.MaxValue, which is positive, so the check
                            // resets it to -1.
                            fEventId--;
                            if (fEventId > 0)
                                fEventId = -1;
                            eventId = fEventId;
                        }
                        finally
                        {
                            queue.Unlock();
                        }

                        // Package layout is one kind byte, four id bytes and the payload. For
                        // example, a 10-byte message becomes a 15-byte array.
                        byte[] data = new byte[(int) (stream.Length + 4 + 1)];
                        // insert byte/int
                        data[0] = SuperHttpPackageKind.Package;
                        // The id is written low byte first (little-endian), so -1 becomes FF FF FF
                        // FF and -2 becomes FE FF FF FF.
                        data[1] = (byte) (eventId >>  0);
                        data[2] = (byte) (eventId >>  8);
                        data[3] = (byte) (eventId >> 16);
                        data[4] = (byte) (eventId >> 24);

                        // Rewinds the stream so the whole message is copied, whatever position an
                        // earlier reader left it at.
                        stream.Position = 0;
                        stream.Read(data, 1+4, (int) stream.Length);

                        // The null argument is passed on to the channel as is. Any exception from
                        // here is handled by the catch blocks below.
                        this.fServer.SendAsyncResponse(this, null, data);
                    }
                    catch (BranoMex.SDK.Exceptions.SuperChannelTooLargeException)
                    {
                        // ignore
                    }
                    catch (Exception)
                    {
                        // The message was already popped, so it is put back on the queue before
                        // rethrowing; otherwise a failed send would lose it.
                        try
                        {
                            queue.Lock();
                            queue.QueueMessage(stream);
                        }
                        finally
                        {
                            queue.Unlock();
                        }
                        throw;
                    }
                }
            }
            catch (BranoMex.SDK.Exceptions.SuperChannelException)
            {
                // ignore
            }
        }

        public long LastTalk
        {
            get
            {
                return this.fLastTalk;
            }
            set
            {
                this.fLastTalk = value;
            }
        }

        public Queue<SuperHttpServerResponse> ResponseQueue
        {
            get
            {
                return this.fResponseQueue;
            }
        }

        public Queue<WaitingConnection> WaitingConnections
        {
            get
            {
                return this.fWaitingConnections;
            }
        }

        public Socket AssociatedSocket
        {
            get
            {
                return this.fAssociatedSocket;
            }
            set
            {
                this.fAssociatedSocket = value;
            }
        }

        public int RemoteMaxPackageLength
        {
            get
            {
                return this.fRemoteMaxPackageLength;
            }
            set
            {
                this.fRemoteMaxPackageLength = value;
            }
        }

        public Guid ConnectionId
        {
            get
            {
                return this.fConnectionId;
            }
            set
            {
                this.fConnectionId = value;
            }
        }

        public Guid SessionId
        {
            get
            {
                return this.fSessionId;
            }
            set
            {
                this.fSessionId = value;
            }
        }

        #endregion

        #region IDispose

        /// <since>8.361.1058</since>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <since>8.361.1058</since>
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!(this.fDisposed))
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources. 
                if (disposing)
                {
                    // The flag is set only after the socket is closed. CloseAssociatedSocket
                    // swallows socket errors, so in practice the flag is always reached.
                    this.CloseAssociatedSocket();
                    this.fDisposed = true;
                }
            }
        }
        #endregion

        #region Socket management

        /// <since>8.361.1058</since>
        public void CloseAssociatedSocket()
        {
            // Returning on null makes repeated calls harmless, including a call from Dispose after
            // an explicit close.
            if (this.fAssociatedSocket == null)
                return;

            try
            {
                this.fAssociatedSocket.Close();
            }
            catch (SocketException)
            {
                // ignore
            }
            catch (ObjectDisposedException)
            {
                // ignore
            }

            // Cleared even when Close threw, so the connection never keeps a reference to a
            // half-closed socket.
            this.fAssociatedSocket = null;
        }

        #endregion
        #region Nested classes

        /// <summary>
        /// Records a pending request channel together with the moment it started waiting.
        /// </summary>
        public readonly struct WaitingConnection
        {
            public readonly IServerChannelInfo Channel;
            public readonly long Timeout;

            public WaitingConnection(IServerChannelInfo channel)
            {
                Channel = channel;
                // Despite its name, Timeout stores the creation time in UTC ticks, not a duration.
                Timeout = DateTime.UtcNow.Ticks;
            }
        }

        #endregion
    }

    /// <summary>
    /// A response waiting to be delivered to a connection: its headers, body bytes, target
    /// connection and a retry counter. The class only stores these values.
    /// </summary>
    public class SuperHttpServerResponse
    {
        private int fAttempt;
        private HttpHeaders fHeaders;
        private byte[] fResponseData;
        private SuperHttpServerConnection fConnection;

        #region Properties

        public int Attempt
        {
            get
            {
                return this.fAttempt;
            }
            set
            {
                this.fAttempt = value;
            }
        }

        public HttpHeaders Headers
        {
            get
            {
                return this.fHeaders;
            }
            set
            {
                this.fHeaders = value;
            }
        }

        public byte[] ResponseData
        {
            get
            {
                return this.fResponseData;
            }
            set
            {
                this.fResponseData = value;
            }
        }

        public SuperHttpServerConnection Connection
        {
            get
            {
                return this.fConnection;
            }
            set
            {
                this.fConnection = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// InternetPack async server for the TCP super channel; it keeps a reference to the channel
    /// that owns it.
    /// </summary>
    public class AsyncTcpServer : AsyncServer
    {
        private readonly SuperTcpServerChannel fOwner;

        /// <since>4.15</since>
        public AsyncTcpServer(SuperTcpServerChannel owner)
        {
            this.fOwner = owner;
        }

        public SuperTcpServerChannel Owner
        {
            get
            {
                return this.fOwner;
            }
        }

        /// <summary>
        /// Called with the InternetPack server, so each worker is bound to that server rather than
        /// to Owner.
        /// </summary>
        protected override object CreateWorker(BranoMex.InternetPack.Server owner)
        {
            return new SuperTcpServerChannelWorker(owner);
        }
    }

    /// <summary>
    /// Drains a TCP client's message queue through a send delegate and tells its owner when the
    /// queue runs dry.
    /// </summary>
    internal sealed class SuperTcpEventDispatcher
    {
        private readonly IMessageQueue _queue;
        private readonly SuperTcpEventSendDelegate _sendMethod;
        /// <summary>
        /// Clears the owner's "queue being processed" flag so a later message can start a new
        /// dispatch.
        /// </summary>
        private readonly Action _clearQueueProcessingFlagCallback;

        public SuperTcpEventDispatcher(IMessageQueue queue, SuperTcpEventSendDelegate sendMethod, Action clearQueueProcessingFlagCallback)
        {
            _queue = queue;
            _sendMethod = sendMethod;
            _clearQueueProcessingFlagCallback = clearQueueProcessingFlagCallback;
        }

        public void DispatchEvents()
        {
            // Same as passing no pool.
            this.DispatchEvents(null);
        }

        public void DispatchEvents(ThreadPool pool)
        {
            Stream stream = null;
            try
            {
                while ((true))
                {
                    try
                    {
                        try
                        {
                            _queue.Lock();
                            stream = _queue.Count > 0 ? _queue.PopMessage() : null;
                        }
                        finally
                        {
                            _queue.Unlock();
                        }
                        // The callback runs only when the queue is found empty. It does not run
                        // when an exception ends the loop.
                        if (stream == null)
                        {
                            _clearQueueProcessingFlagCallback();
                            break;
                        }

                        // Unlike the HTTP path, the payload is sent without a kind byte or event
                        // id prefix.
                        var data = BranoMex.SDK.Helpers.StreamHelpers.StreamToBuffer(stream);

                        _sendMethod(0, data);
                    }
                    catch (BranoMex.SDK.Exceptions.SuperChannelTooLargeException)
                    {
                        // ignore
                    }
                    catch (Exception)
                    {
                        // The popped message is re-queued before rethrowing, so it can be sent
                        // again on a later dispatch.
                        try
                        {
                            _queue.Lock();
                            _queue.QueueMessage(stream);
                        }
                        finally
                        {
                            _queue.Unlock();
                        }
                        throw;
                    }
                }
            }
            catch (BranoMex.SDK.Exceptions.SuperChannelException)
            {
                // ignore
            }
        }
    }
}
