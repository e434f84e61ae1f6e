/*
 * Sends request messages to a server over one TCP connection and matches each reply to its caller
 * by package id, while also passing server-pushed events to registered receivers. Setting Active
 * to true runs Activate, which builds a SuperTcpClientWorker and opens the connection; setting it
 * to false runs Deactivate. IntDispatch, BeginDispatch and RetrieveRodl each send a package and
 * record a WaitingRequest in the shared fWaitingRequests list under that list's lock, then either
 * block on it or get called back. The worker hands received packages to IncomingData: negative ids
 * are events for PooledEvent, and other ids complete the matching WaitingRequest, while
 * UnknownNoAck completes one with an error code. Between BeginInit and EndInit, writes to Active
 * are held back and applied at EndInit.
 */
namespace BranoMex.SDK
{
    using BranoMex.SDK.Exceptions;
    using BranoMex.SDK.Rodl;
    using BranoMex.InternetPack;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;

    [ChannelProtocol("supertcp"), ChannelProtocol("supertcps"), ClientChannel, ToolboxBitmap(typeof(ClientChannel), "Glyphs.SuperTcpClientChannel.bmp")]
    public class IpSuperTcpClientChannel : ClientChannel, IRodlAccess, IActiveEventChannel, IMultiThreadAwareChannel, ISecureConnectionChannel, ISupportInitialize
    {
        private int fMaxPackageSize;
        /// <summary>
        /// Becomes non-empty in Activate or, if still empty, in BeforeDispatch from the first
        /// message's id. The ClientID setter blocks changing it while active.
        /// </summary>
        private Guid _clientId;
        private EventHandler fOnConnected;
        private EventHandler fOnDisconnected;
        private const int DEFAULT_LOCK_TIMEOUT = 0x2710;
        private const int DEFAULT_PORT = 0x1f97;
        private const string DEFAULT_HOSTNAME = "localhost";
        /// <summary>
        /// Default for RequestTimeout, which WaitOne takes in milliseconds, and for AckWaitTimeout.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 0xea60;
        private const int DEFAULT_CONNECT_TIMEOUT = 0x2710;
        /// <summary>
        /// One TcpClient is reused by every Activate. Its SslOptions back this channel's SslOptions
        /// property, so TLS settings live on it.
        /// </summary>
        private readonly TcpClient fTcpClient;
        /// <summary>
        /// Guards fEventReceiverList. PooledEvent.Callback holds it while dispatching, so Register
        /// and Unregister wait until an event delivery in progress ends.
        /// </summary>
        private readonly object fLock = new object();
        private int fPort;
        private string fHostname;
        private int fRequestTimeout;
        private bool fAutoReconnect;
        private int fReconnectTimeout;
        private int fIdleTimeoutMinutes;
        private IThreadPool fEventThreadPool;
        /// <summary>
        /// True only when Activate created the pool itself. Dispose disposes the pool only in that
        /// case, and both the EventThreadPool setter and CopyProperties clear this flag.
        /// </summary>
        private bool fOwnsThreadPool;
        private bool fUseEventThreadPool;
        private bool fSkipAck;
        private int fConnectTimeout;
        /// <summary>
        /// The Active setter sets this before Activate or Deactivate runs. Activate sets it back to
        /// false if connecting throws.
        /// </summary>
        private bool fActive;
        private int fAckWaitTimeout;
        /// <summary>
        /// Methods copy this into a local before the null check, so a worker swapped in by Activate
        /// or SetWorker cannot change under them partway through.
        /// </summary>
        private SuperTcpClientWorker fWorker;
        /// <summary>
        /// Requests that were sent but not yet answered. SendPackage and the Add both happen under
        /// the lock that IncomingData takes for its lookup, so even a reply that arrives
        /// immediately finds its entry.
        /// </summary>
        private readonly List<WaitingRequest> fWaitingRequests;
        private readonly List<IEventReceiver> fEventReceiverList;
        private bool fInitializing;
        /// <summary>
        /// Set by Active while fInitializing is true. EndInit turns the channel on only if this
        /// holds true.
        /// </summary>
        private bool fMustActivate;

        public IpSuperTcpClientChannel()
        {
            this.fTcpClient = new TcpClient();
            // Writes base.TargetUri directly and bypasses the override setter, so SslOptions are
            // not touched here. That is why fPort and fHostname are assigned by hand just below to
            // match.
            base.TargetUri = BuildTargetUri("supertcp", DEFAULT_HOSTNAME, DEFAULT_PORT, "bin");
            this.fPort = DEFAULT_PORT;
            this.fHostname = DEFAULT_HOSTNAME;
            this.AutoReconnect = true;
            this.ReconnectTimeout = 500;
            this.RequestTimeout = DEFAULT_TIMEOUT;
            // Matches the DefaultValue attribute on MaxPackageSize.
            this.fMaxPackageSize = 0xa00000;
            this.ConnectTimeout = DEFAULT_CONNECT_TIMEOUT;
            this.AckWaitTimeout = DEFAULT_TIMEOUT;
            this.UseEventThreadPool = true;
            this.fWaitingRequests = new List<WaitingRequest>();
            this.fEventReceiverList = new List<IEventReceiver>();
        }

        public IpSuperTcpClientChannel(IContainer container) : this()
        {
            // Registering with the container lets the container dispose this channel along with
            // its other components.
            container.Add(this);
        }

        void ISupportInitialize.BeginInit()
        {
            this.fInitializing = true;
        }

        void ISupportInitialize.EndInit()
        {
            // Clearing the flag first lets the Active setter below call Activate for real. If
            // fMustActivate is false, the channel simply stays inactive.
            this.fInitializing = false;
            if (this.fMustActivate)
            {
                this.Active = true;
            }
        }

        public override object Clone()
        {
            // The clone starts inactive with its own new TcpClient. Only settings come across,
            // through CopyProperties.
            IpSuperTcpClientChannel channel = new IpSuperTcpClientChannel();
            channel.CopyProperties(this);
            return channel;
        }

        /// <summary>
        /// Copies settings and event subscribers but not the connection, worker or waiting
        /// requests. The clone shares any event pool with the source but does not take ownership
        /// of it.
        /// </summary>
        protected override void CopyProperties(ClientChannel source)
        {
            base.CopyProperties(source);
            IpSuperTcpClientChannel channel = (IpSuperTcpClientChannel) source;
            this.fMaxPackageSize = channel.fMaxPackageSize;
            // Goes through the ClientID setter. The clone is inactive, so it never throws here,
            // and both channels end up with the same client id.
            this.ClientID = channel.ClientID;
            this.fOnConnected = channel.fOnConnected;
            this.fOnDisconnected = channel.fOnDisconnected;
            this.fRequestTimeout = channel.fRequestTimeout;
            this.fAutoReconnect = channel.fAutoReconnect;
            this.fReconnectTimeout = channel.fReconnectTimeout;
            this.fIdleTimeoutMinutes = channel.fIdleTimeoutMinutes;
            this.fEventThreadPool = channel.fEventThreadPool;
            this.fOwnsThreadPool = false;
            this.fUseEventThreadPool = channel.fUseEventThreadPool;
            this.fSkipAck = channel.fSkipAck;
            this.fConnectTimeout = channel.fConnectTimeout;
            this.fAckWaitTimeout = channel.fAckWaitTimeout;
            // SslOptions belongs to the clone's own TcpClient, so the source's settings are copied
            // into it rather than the object being shared.
            SslConnectionFactory sslOptions = this.SslOptions;
            sslOptions.CopyProperties(channel.SslOptions);
        }

        /// <summary>
        /// Called from the Active setter after fActive is already true. It assigns a client id,
        /// makes sure an event pool exists if events use one, configures a worker, connects, and
        /// then calls Setup.
        /// </summary>
        protected virtual void Activate()
        {
            if (this.ClientID == Guid.Empty)
            {
                this.ClientID = Guid.NewGuid();
            }
            // A pool given through EventThreadPool is used as it is. A pool is created and owned
            // only when none is assigned and pooling is on.
            if ((this.EventThreadPool == null) && this.fUseEventThreadPool)
            {
                this.fEventThreadPool = new ThreadPool();
                this.fOwnsThreadPool = true;
            }
            // The worker gets copies of the ack settings and the client id, so changing SkipAck or
            // AckWaitTimeout later only affects the next Activate.
            this.fWorker = new SuperTcpClientWorker(this) {
                SkipAck = this.fSkipAck,
                AckWaitTimeout = this.fAckWaitTimeout,
                Connected = true,
                ClientId = this.ClientID
            };
            try
            {
                this.fWorker.DataConnection = this.fTcpClient.Connect(this.fHostname, this.fPort);
            }
            catch (Exception)
            {
                // Resetting the flag makes Active read false again, so a later Active = true calls
                // Activate once more. The exception still reaches whoever set Active.
                this.fActive = false;
                throw;
            }
            // Setup runs only once DataConnection has been assigned.
            this.fWorker.Setup();
        }

        /// <summary>
        /// Each event package gets its own PooledEvent that holds the bytes. With pooling off,
        /// receivers run on the thread that delivered the package; with it on, delivery is queued.
        /// </summary>
        private void ProcessEvent(byte[] package)
        {
            PooledEvent state = new PooledEvent(package, this);
            if (!this.fUseEventThreadPool)
            {
                state.Callback(null);
            }
            else
            {
                // This throws when UseEventThreadPool was switched on after an Activate that ran
                // with it off and no pool assigned, because Activate is the only place a pool is
                // created.
                if (this.EventThreadPool == null)
                {
                    throw new Exception("No thread pool assigned");
                }
                this.EventThreadPool.QueueItem(new ThreadPoolCallback(state.Callback));
            }
        }

        /// <summary>
        /// If the channel has no id it takes the message's id. For example, with an empty channel
        /// id and a message carrying X, the channel becomes X and Activate keeps it. It then
        /// activates, waits up to ConnectTimeout for the worker's ConnectEvent, and stamps the
        /// channel id onto the message.
        /// </summary>
        protected override void BeforeDispatch(IMessage message)
        {
            if (this.ClientID == Guid.Empty)
            {
                this.ClientID = message.ClientID;
            }
            base.BeforeDispatch(message);
            this.Active = true;
            SuperTcpClientWorker worker = this.fWorker;
            if (worker == null)
            {
                throw new SuperChannelException("Could not connect");
            }
            // WaitOne returns false on timeout. With the default ConnectTimeout of 10000 ms, this
            // throws SuperChannelTimeoutException after ten seconds without a connection signal.
            if (!worker.ConnectEvent.WaitOne(this.fConnectTimeout, false))
            {
                throw new SuperChannelTimeoutException();
            }
            message.ClientID = this.ClientID;
        }

        /// <summary>
        /// The asynchronous path. It serializes the message, sends it, and returns an
        /// AsyncDispatcher that completes when the matching reply or an error triggers the
        /// WaitingRequest.
        /// </summary>
        protected override IClientAsyncResult BeginDispatch(IMessage message, AsyncCallback callback, bool disposeChannel, object userData)
        {
            this.BeforeDispatch(message);
            if (message.ClientID == Guid.Empty)
            {
                message.ClientID = Guid.NewGuid();
            }
            // TriggerBeforeSendStream may replace the stream, so the bytes are read from whatever
            // stream comes back. The length is cast to int, which caps a message at int.MaxValue
            // bytes.
            Stream stream = message.GetStream();
            this.TriggerBeforeSendStream(ref stream);
            byte[] buffer = new byte[(int) stream.Length];
            stream.Position = 0L;
            stream.Read(buffer, 0, buffer.Length);
            // The same byte array is kept as the retry payload, so a retried send reuses these
            // exact bytes.
            AsyncDispatcher result = new AsyncDispatcher(this, message, callback, userData, buffer);
            SuperTcpClientWorker worker = this.fWorker;
            if (worker == null)
            {
                throw new SuperChannelException("No connection available");
            }
            lock (this.fWaitingRequests)
            {
                int id = worker.SendPackage(0, buffer);
                // Created without a wait event: completion reaches the dispatcher only through
                // HaveData, on the thread that calls Trigger.
                WaitingRequest request = new WaitingRequest(id, false);
                request.HaveData += new EventHandler(result.Trigger);
                // The dispatcher's IsCompleted reads false from this point until Trigger finishes.
                result.SetRequest(request);
                this.fWaitingRequests.Add(request);
            }
            return result;
        }

        /// <summary>
        /// No status check is made before dispatch on this channel.
        /// </summary>
        protected override void CheckChannelStatus()
        {
        }

        protected internal virtual void IncomingData(SuperTcpPackage package)
        {
            // The worker's packages use negative ids for server-pushed events and non-negative ids
            // for replies.
            if (package.Id < 0)
            {
                this.ProcessEvent(package.Data);
            }
            else
            {
                WaitingRequest request = null;
                lock (this.fWaitingRequests)
                {
                    // Searches from newest to oldest, and the first entry with a matching id wins.
                    for (int i = this.fWaitingRequests.Count - 1; i >= 0; i--)
                    {
                        if (this.fWaitingRequests[i].Id == package.Id)
                        {
                            request = this.fWaitingRequests[i];
                            break;
                        }
                    }
                }
                if (request == null)
                {
                    // Thrown when no entry matches, for example when a synchronous caller has
                    // already timed out and removed its entry before the reply arrives.
                    throw new Exception("Unknown target");
                }
                // The data is stored before Trigger so that a waiter woken by the event or the
                // HaveData handler sees it.
                request.ResultData = package.Data;
                request.Trigger();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Deactivates the connection before the owned pool is disposed. A pool assigned
                // from outside is left alone.
                this.Active = false;
                if (this.fOwnsThreadPool)
                {
                    this.fEventThreadPool.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fetches the server's library description with a fixed four-byte request. It goes through
        /// the same send and receive stream hooks as messages and waits up to RequestTimeout.
        /// Unlike BeginDispatch, it does not call BeforeDispatch, so the client id is not taken
        /// from any message.
        /// </summary>
        RodlLibrary IRodlAccess.RetrieveRodl()
        {
            this.Active = true;
            SuperTcpClientWorker worker = this.fWorker;
            if (worker == null)
            {
                throw new SuperChannelException("No connection available");
            }
            if (!worker.ConnectEvent.WaitOne(this.fConnectTimeout, false))
            {
                throw new SuperChannelTimeoutException();
            }
            byte[] buffer = new byte[] { 0x52, 0x4f, 0x44, 0x4c };
            Stream input = new MemoryStream(buffer);
            this.TriggerBeforeSendStream(ref input);
            buffer = new byte[(int) input.Length];
            input.Position = 0L;
            input.Read(buffer, 0, buffer.Length);
            WaitingRequest item = null;
            lock (this.fWaitingRequests)
            {
                int id = worker.SendPackage(0, buffer);
                item = new WaitingRequest(id);
                this.fWaitingRequests.Add(item);
            }
            try
            {
                // The return value of WaitOne is not checked. The result is judged by ResultData
                // afterward, so both a timeout and an error from UnknownNoAck end in
                // SuperChannelTimeoutException here.
                item.Event.WaitOne(this.fRequestTimeout, false);
            }
            finally
            {
                lock (this.fWaitingRequests)
                {
                    // The entry is removed even when waiting throws, so a late reply no longer
                    // matches anything.
                    this.fWaitingRequests.Remove(item);
                }
            }
            if (item.Event != null)
            {
                item.Event.Close();
            }
            if (item.ResultData == null)
            {
                throw new SuperChannelTimeoutException();
            }
            Stream stream = new MemoryStream(item.ResultData);
            this.TriggerAfterReceiveStream(ref stream);
            stream.Position = 0L;
            return new RodlLibrary(stream);
        }

        /// <summary>
        /// Disconnect errors from a socket that is already closed or disposed are swallowed so that
        /// worker.Done still runs. fWorker itself is left in place.
        /// </summary>
        protected virtual void Deactivate()
        {
            SuperTcpClientWorker worker = this.fWorker;
            if (worker != null)
            {
                try
                {
                    worker.DataConnection.Disconnect();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (SocketException)
                {
                }
                worker.Done();
            }
        }

        /// <summary>
        /// The synchronous path. It sends the hooked request bytes and blocks up to RequestTimeout
        /// for the reply, then reads the reply into response. This method does not call
        /// BeforeDispatch.
        /// </summary>
        protected override void IntDispatch(Stream request, IMessage response)
        {
            this.TriggerBeforeSendStream(ref request);
            byte[] buffer = new byte[(int) request.Length];
            request.Position = 0L;
            request.Read(buffer, 0, buffer.Length);
            WaitingRequest item = null;
            SuperTcpClientWorker worker = this.fWorker;
            if (worker == null)
            {
                throw new SuperChannelException("No connection available");
            }
            lock (this.fWaitingRequests)
            {
                int id = worker.SendPackage(0, buffer);
                item = new WaitingRequest(id);
                this.fWaitingRequests.Add(item);
            }
            try
            {
                item.Event.WaitOne(this.fRequestTimeout, false);
            }
            finally
            {
                lock (this.fWaitingRequests)
                {
                    this.fWaitingRequests.Remove(item);
                }
            }
            // ResultError starts at -1. If nothing arrives, it stays -1 and falls through to the
            // timeout message. Codes 0 and 3 from UnknownNoAck get their own messages, and any
            // other code is also reported as a timeout.
            if (item.ResultData == null)
            {
                switch (item.ResultError)
                {
                    case 0:
                        throw new Exception("SuperTcp package from server is too large.");

                    case 3:
                        throw new Exception("SuperTcp queue full on server.");
                }
                throw new Exception("SuperTcp timeout waiting for a response.");
            }
            item.Event.Close();
            Stream stream = new MemoryStream(item.ResultData);
            this.TriggerAfterReceiveStream(ref stream);
            stream.Position = 0L;
            // The response must be prepared with InitializeRead before ReadFromStream.
            response.InitializeRead(this);
            response.ReadFromStream(stream);
        }

        public void RegisterEventReceiver(IEventReceiver receiver)
        {
            lock (this.fLock)
            {
                // A duplicate registration is ignored, so each receiver gets each event only once.
                if (!this.fEventReceiverList.Contains(receiver))
                {
                    this.fEventReceiverList.Add(receiver);
                }
            }
        }

        public void UnregisterEventReceiver(IEventReceiver receiver)
        {
            lock (this.fLock)
            {
                // Unregistering a receiver that is not in the list does nothing.
                if (this.fEventReceiverList.Contains(receiver))
                {
                    this.fEventReceiverList.Remove(receiver);
                }
            }
        }

        /// <summary>
        /// Replaces the current worker. Later sends and status reads in this class go through the
        /// new one.
        /// </summary>
        internal void SetWorker(SuperTcpClientWorker worker)
        {
            this.fWorker = worker;
        }

        /// <summary>
        /// A reference comparison: it returns true only for the very instance stored in fWorker. An
        /// older worker gets false once Activate or SetWorker has replaced it.
        /// </summary>
        internal bool CheckWorker(SuperTcpClientWorker worker)
        {
            return (this.fWorker == worker);
        }

        /// <summary>
        /// Handlers run on the calling thread. With no subscribers nothing happens. Clones copy
        /// these handlers.
        /// </summary>
        protected internal virtual void TriggerConnected()
        {
            if (this.fOnConnected != null)
            {
                this.fOnConnected(this, EventArgs.Empty);
            }
        }

        protected internal virtual void TriggerDisconnected()
        {
            if (this.fOnDisconnected != null)
            {
                this.fOnDisconnected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Completes a pending request with an error code and no data, and an unknown id is
        /// silently ignored. Trigger runs inside the lock; an async request's handler locks the
        /// same list again, which Monitor allows on the same thread.
        /// </summary>
        internal void UnknownNoAck(int id, byte errorCode)
        {
            lock (this.fWaitingRequests)
            {
                WaitingRequest request = null;
                for (int i = this.fWaitingRequests.Count - 1; i >= 0; i--)
                {
                    if (this.fWaitingRequests[i].Id == id)
                    {
                        request = this.fWaitingRequests[i];
                        break;
                    }
                }
                if (request != null)
                {
                    request.ResultError = errorCode;
                    request.Trigger();
                }
            }
        }

        [Category("Server"), DefaultValue(0xa00000)]
        public int MaxPackageSize
        {
            get
            {
                return this.fMaxPackageSize;
            }
            set
            {
                this.fMaxPackageSize = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Guid ClientID
        {
            get
            {
                return this._clientId;
            }
            set
            {
                // For example, while active with id A, setting A again is allowed but setting B
                // throws. When the channel is inactive, any value is accepted.
                if (this.Active && (value != this.ClientID) && (this.ClientID != Guid.Empty))
                {
                    throw new InvalidOperationException("ClientID cannot be changed while the server connection is open");
                }
                this._clientId = value;
            }
        }

        [Category("Channel")]
        public event EventHandler OnConnected
        {
            add
            {
                this.fOnConnected = (EventHandler) Delegate.Combine(this.fOnConnected, value);
            }
            remove
            {
                this.fOnConnected = (EventHandler) Delegate.Remove(this.fOnConnected, value);
            }
        }

        [Category("Channel")]
        public event EventHandler OnDisconnected
        {
            add
            {
                this.fOnDisconnected = (EventHandler) Delegate.Combine(this.fOnDisconnected, value);
            }
            remove
            {
                this.fOnDisconnected = (EventHandler) Delegate.Remove(this.fOnDisconnected, value);
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TcpClient TcpClient
        {
            get
            {
                return this.fTcpClient;
            }
        }

        /// <summary>
        /// Returns the TcpClient's live settings object. The TargetUri setter overwrites its
        /// Enabled and TargetHostName.
        /// </summary>
        [Category("Security"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SslConnectionFactory SslOptions
        {
            get
            {
                return this.fTcpClient.SslOptions;
            }
        }

        [Category("Channel"), DefaultValue(DEFAULT_PORT)]
        public int Port
        {
            get
            {
                return this.fPort;
            }
            set
            {
                this.fPort = value;
                // Rebuilds the base URI, keeping its scheme, host and path, without the TargetUri
                // override's port fallback or its SslOptions changes. An open connection keeps its
                // old port until the next Activate.
                base.TargetUri = BuildTargetUri(base.TargetUri.Scheme, base.TargetUri.Host, value, base.TargetUri.AbsolutePath);
            }
        }

        [Category("Channel"), DefaultValue(DEFAULT_HOSTNAME)]
        public string Hostname
        {
            get
            {
                return this.fHostname;
            }
            set
            {
                this.fHostname = value;
                // Rebuilds the base URI with its scheme, port and path kept. The new host is used
                // at the next Activate.
                base.TargetUri = BuildTargetUri(base.TargetUri.Scheme, value, base.TargetUri.Port, base.TargetUri.AbsolutePath);
            }
        }

        /// <summary>
        /// In milliseconds. It bounds the waits in IntDispatch and RetrieveRodl; BeginDispatch sets
        /// no timer of its own here.
        /// </summary>
        [Category("Channel"), DefaultValue(DEFAULT_TIMEOUT)]
        public int RequestTimeout
        {
            get
            {
                return this.fRequestTimeout;
            }
            set
            {
                this.fRequestTimeout = value;
            }
        }

        [DefaultValue(true), Category("Channel")]
        public bool AutoReconnect
        {
            get
            {
                return this.fAutoReconnect;
            }
            set
            {
                this.fAutoReconnect = value;
            }
        }

        [Category("Channel"), DefaultValue(500)]
        public int ReconnectTimeout
        {
            get
            {
                return this.fReconnectTimeout;
            }
            set
            {
                this.fReconnectTimeout = value;
            }
        }

        [DefaultValue(0), Category("Channel")]
        public int IdleTimeoutMinutes
        {
            get
            {
                return this.fIdleTimeoutMinutes;
            }
            set
            {
                this.fIdleTimeoutMinutes = value;
            }
        }

        [Category("Channel")]
        public IThreadPool EventThreadPool
        {
            get
            {
                return this.fEventThreadPool;
            }
            set
            {
                // Assigning a pool marks it as not owned, so Dispose leaves it for the caller to
                // dispose.
                this.fEventThreadPool = value;
                this.fOwnsThreadPool = false;
            }
        }

        /// <summary>
        /// Read when Activate decides whether to create a pool, and again for every incoming event
        /// in ProcessEvent.
        /// </summary>
        [DefaultValue(true), Category("Channel")]
        public bool UseEventThreadPool
        {
            get
            {
                return this.fUseEventThreadPool;
            }
            set
            {
                this.fUseEventThreadPool = value;
            }
        }

        /// <summary>
        /// Copied to the worker only in Activate.
        /// </summary>
        [Category("Channel"), DefaultValue(false)]
        public bool SkipAck
        {
            get
            {
                return this.fSkipAck;
            }
            set
            {
                this.fSkipAck = value;
            }
        }

        /// <summary>
        /// Bounds the wait for the worker's ConnectEvent in BeforeDispatch and RetrieveRodl. It is
        /// not passed to TcpClient.Connect here.
        /// </summary>
        [DefaultValue(DEFAULT_CONNECT_TIMEOUT), Category("Channel")]
        public int ConnectTimeout
        {
            get
            {
                return this.fConnectTimeout;
            }
            set
            {
                this.fConnectTimeout = value;
            }
        }

        [DefaultValue(false)]
        public bool Active
        {
            get
            {
                return this.fActive;
            }
            // During initialization the value is only recorded. Going from true to false
            // deactivates, going from false to true activates, and setting the current value again
            // does nothing.
            set
            {
                if (this.fInitializing)
                {
                    this.fMustActivate = value;
                }
                else if (this.fActive && !value)
                {
                    this.fActive = false;
                    this.Deactivate();
                }
                else if (!this.fActive && value)
                {
                    this.fActive = true;
                    this.Activate();
                }
            }
        }

        public bool Connected
        {
            get
            {
                SuperTcpClientWorker worker = this.fWorker;
                if (worker == null)
                {
                    return false;
                }
                // Reads the worker's state under a lock on that worker instance.
                lock (worker)
                {
                    return worker.Connected;
                }
            }
        }

        [DefaultValue(DEFAULT_TIMEOUT), Category("Channel")]
        public int AckWaitTimeout
        {
            get
            {
                return this.fAckWaitTimeout;
            }
            set
            {
                this.fAckWaitTimeout = value;
            }
        }

        protected bool Initializing
        {
            get
            {
                return this.fInitializing;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Uri TargetUri
        {
            get
            {
                return base.TargetUri;
            }
            // Host, port and TLS settings follow the URI. A port of 0 or less falls back to the default
            // port 8087. TLS is enabled only for the "supertcps" scheme.
            set
            {
                base.TargetUri = value;
                this.fHostname = value.Host;
                int port = value.Port;
                this.fPort = (port > 0) ? port : DEFAULT_PORT;
                this.SslOptions.Enabled = value.Scheme == "supertcps";
                this.SslOptions.TargetHostName = value.Host;
            }
        }

        /// <summary>
        /// The result object for BeginDispatch. It completes when its WaitingRequest triggers and
        /// may resend the request after a login or exception handler asks for a retry. Completion
        /// means fRequest is null, and its wait handle is created only on demand.
        /// </summary>
        private class AsyncDispatcher : IClientAsyncResult
        {
            private readonly IpSuperTcpClientChannel fOwner;
            private WaitingRequest fRequest;
            private readonly IMessage fMessage;
            private readonly AsyncCallback fCallback;
            private volatile ManualResetEvent fWaitHandle;
            private Exception fException;
            private readonly object fObject;
            /// <summary>
            /// The bytes after the send hook ran. A retry resends them unchanged, so the hook is
            /// not run a second time.
            /// </summary>
            private readonly byte[] fRetryStream;

            public AsyncDispatcher(IpSuperTcpClientChannel owner, IMessage message, AsyncCallback callback, object userData, byte[] retryStream)
            {
                this.fOwner = owner;
                this.fMessage = message;
                this.fCallback = callback;
                this.fObject = userData;
                this.fRetryStream = retryStream;
            }

            public void Dispose()
            {
            }

            public void SetRequest(IpSuperTcpClientChannel.WaitingRequest request)
            {
                this.fRequest = request;
            }

            /// <summary>
            /// Runs on the thread that triggers the WaitingRequest. It removes the request, then
            /// decodes the reply or turns the error code into an exception. On retry it resends
            /// under a new id, reinserts the same request, and returns without completing; the next
            /// reply calls this method again.
            /// </summary>
            public void Trigger(object sender, EventArgs e)
            {
                bool retry = false;
                do
                {
                    try
                    {
                        lock (this.fOwner.fWaitingRequests)
                        {
                            this.fOwner.fWaitingRequests.Remove(this.fRequest);
                        }
                        if (this.fRequest.ResultData == null)
                        {
                            // ResultError -1, meaning no code was reported, and codes other than 0
                            // and 3 all give the timeout message.
                            switch (this.fRequest.ResultError)
                            {
                                case 0:
                                    throw new Exception("Message from server too large");

                                case 3:
                                    throw new Exception("Queue full on server side");
                            }
                            throw new Exception("Timeout waiting for a response");
                        }
                        Stream stream = new MemoryStream(this.fRequest.ResultData);
                        this.fOwner.TriggerAfterReceiveStream(ref stream);
                        stream.Position = 0L;
                        this.fMessage.InitializeRead(this.fOwner);
                        this.fMessage.ReadFromStream(stream);
                    }
                    catch (SessionNotFoundException exception)
                    {
                        // A more specific exception than the one caught below; the login handler
                        // decides whether to resend.
                        bool loginSuccessful;
                        this.fOwner.TriggerOnLoginNeeded(exception, out loginSuccessful);
                        if (loginSuccessful)
                        {
                            retry = true;
                        }
                        else
                        {
                            this.fException = exception;
                        }
                    }
                    catch (Exception exception2)
                    {
                        // The exception handler sets retry. If no retry is asked for, the
                        // exception is stored and rethrown later by Message.
                        this.fOwner.TriggerOnException(exception2, out retry);
                        if (!retry)
                        {
                            this.fException = exception2;
                        }
                    }
                    if (retry)
                    {
                        lock (this.fOwner.fWaitingRequests)
                        {
                            SuperTcpClientWorker worker = this.fOwner.fWorker;
                            if (worker == null)
                            {
                                throw new SuperChannelException("No connection available");
                            }
                            int id = worker.SendPackage(0, this.fRetryStream);
                            // The request object is reused with a fresh id, so an old reply for
                            // the previous id no longer matches.
                            this.fRequest.ResultError = 0;
                            this.fRequest.ResultData = null;
                            this.fRequest.Id = id;
                            this.fOwner.fWaitingRequests.Add(this.fRequest);
                        }
                        return;
                    }
                }
                while (retry);
                // Clearing fRequest marks completion. It is done before the handle is set and the
                // callback runs, so both see IsCompleted as true.
                this.fRequest = null;
                if (this.fWaitHandle != null)
                {
                    this.fWaitHandle.Set();
                }
                if (this.fCallback != null)
                {
                    this.fCallback(this);
                }
            }

            /// <summary>
            /// Blocks until complete, then closes and drops the wait handle. It rethrows any stored
            /// failure, and otherwise returns the same message object now filled from the reply.
            /// </summary>
            public IMessage Message
            {
                get
                {
                    if (!this.IsCompleted && (this.AsyncWaitHandle != null))
                    {
                        this.AsyncWaitHandle.WaitOne();
                    }
                    lock (this)
                    {
                        if (this.AsyncWaitHandle != null)
                        {
                            this.AsyncWaitHandle.Close();
                            this.fWaitHandle = null;
                        }
                    }
                    if (this.fException != null)
                    {
                        throw this.fException;
                    }
                    return this.fMessage;
                }
            }

            public object AsyncState
            {
                get
                {
                    return this.fObject;
                }
            }

            public WaitHandle AsyncWaitHandle
            {
                get
                {
                    if (this.fWaitHandle != null)
                    {
                        return this.fWaitHandle;
                    }
                    // Double-checked creation. If completion has already happened, the new handle
                    // starts set so WaitOne returns at once; if Trigger completes afterward, it
                    // sees the handle and sets it.
                    lock (this)
                    {
                        if (this.fWaitHandle != null)
                        {
                            return this.fWaitHandle;
                        }
                        ManualResetEvent waitHandle = new ManualResetEvent(false);
                        this.fWaitHandle = waitHandle;
                        if (this.IsCompleted)
                        {
                            waitHandle.Set();
                        }
                        return waitHandle;
                    }
                }
            }

            public bool CompletedSynchronously
            {
                get
                {
                    // Always false, even when the reply arrives before BeginDispatch returns.
                    return false;
                }
            }

            public bool IsCompleted
            {
                get
                {
                    return (this.fRequest == null);
                }
            }
        }

        /// <summary>
        /// Carries one event's bytes. Each registered receiver gets its own MemoryStream over the
        /// same array, so stream positions are independent. The receiver list's lock is held for
        /// the whole delivery.
        /// </summary>
        private class PooledEvent
        {
            private readonly IpSuperTcpClientChannel fOwner;
            private readonly byte[] fData;

            public PooledEvent(byte[] packageData, IpSuperTcpClientChannel owner)
            {
                this.fOwner = owner;
                this.fData = packageData;
            }

            public void Callback(ThreadPool caller)
            {
                lock (this.fOwner.fLock)
                {
                    if (this.fOwner.fEventReceiverList != null)
                    {
                        foreach (IEventReceiver receiver in this.fOwner.fEventReceiverList)
                        {
                            receiver.Dispatch(new MemoryStream(this.fData));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One outstanding request. Synchronous callers wait on the AutoResetEvent, which releases
        /// one waiter per Set, while the async path uses the HaveData handlers. ResultError stays
        /// -1 until an error code is reported.
        /// </summary>
        private class WaitingRequest
        {
            private readonly AutoResetEvent fEvent;
            private int fId;
            private int fResultError = -1;
            private byte[] fResultData;
            private EventHandler fHaveData;

            public WaitingRequest(int id)
            {
                this.fId = id;
                this.fEvent = new AutoResetEvent(false);
            }

            public WaitingRequest(int id, bool createEvent)
            {
                this.fId = id;
                if (createEvent)
                {
                    this.fEvent = new AutoResetEvent(false);
                }
            }

            /// <summary>
            /// Sets the event first, then raises HaveData on the calling thread.
            /// </summary>
            public void Trigger()
            {
                if (this.fEvent != null)
                {
                    this.fEvent.Set();
                }
                if (this.fHaveData != null)
                {
                    this.fHaveData(this, EventArgs.Empty);
                }
            }

            public AutoResetEvent Event
            {
                get
                {
                    return this.fEvent;
                }
            }

            public int ResultError
            {
                get
                {
                    return this.fResultError;
                }
                set
                {
                    this.fResultError = value;
                }
            }

            public int Id
            {
                get
                {
                    return this.fId;
                }
                // Changed when AsyncDispatcher resends under a new package id.
                set
                {
                    this.fId = value;
                }
            }

            public byte[] ResultData
            {
                get
                {
                    return this.fResultData;
                }
                set
                {
                    this.fResultData = value;
                }
            }

            public event EventHandler HaveData
            {
                add
                {
                    this.fHaveData = (EventHandler) Delegate.Combine(this.fHaveData, value);
                }
                remove
                {
                    this.fHaveData = (EventHandler) Delegate.Remove(this.fHaveData, value);
                }
            }
        }
    }
}
