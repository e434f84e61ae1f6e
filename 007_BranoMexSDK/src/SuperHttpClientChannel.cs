using System;
using System.ComponentModel;
using System.IO;
using BranoMex.SDK.Http;
using BranoMex.SDK.Rodl;

namespace BranoMex.SDK
{
    /// <summary>
    /// SuperHttp client channels can be configured to be transport independent
    /// because the online connection is completely hidden from this object. The
    /// reason is that no further handling of the transport connection besides
    /// sending the full request and getting the full response is needed. This
    /// allows to do SuperHttp over TCP and use any of these transport channels
    /// to communicate with the server. The servers however are always hardlinked,
    /// a SuperHTTP over TCP Server can receive messages via TCP only. This makes
    /// it theoretically possible to do SuperHTTP over HTTP and support things
    /// like straight HTTP over POST and SuperHTTP + events on a single url.
    /// </summary>
    public abstract class SuperHttpClientChannel : ClientChannel, IRodlAccess, IActiveEventChannel, IMultiThreadAwareChannel
    {
        private const string DEFAULT_TARGET_URL = "superhttp://localhost:8099/bin";

	    SuperHttpClientChannelWorker _worker;
	    bool _ownsThreadPool;
	    Guid _clientId;
	    bool _active;

        protected SuperHttpClientChannel(SuperHttpClientChannelWorker worker)
        {
			_worker = worker;
            _worker.fOwner = this; // back link to retrieve factors from owner

			TargetUrl = DEFAULT_TARGET_URL;
        }

        /// <summary>
        /// The finalizer stops the worker when Dispose was never called.
        /// </summary>
        ~SuperHttpClientChannel()
        {
            _worker.Deactivate();
            _worker = null;
        }

        protected SuperHttpClientChannelWorker Worker { get { return _worker; } }


      #region Properties



	    #region Connection management
        /// <summary>
        /// Specifies the Thread Pool used for event callbacks.
        /// </summary>
        [Category("Channel")]
        public IThreadPool EventThreadPool
        {
            get { return this._worker.EventThreadPool; }
            // A pool supplied from outside is never owned, so Dispose leaves it alone.
            set { this._worker.EventThreadPool = value; _ownsThreadPool = false; }
        }

        /// <summary>
        /// Specifies if a ThreadPool should be created automatically. Defaults to true
        /// </summary>
        [Category("Channel")]
        [DefaultValue(true)]
        public bool UseEventThreadPool
        {
            get { return this._worker.UseEventThreadPool; }
            set { this._worker.UseEventThreadPool = value; }
        }

        /// <summary>
        /// Specifies the GUID used to identify the client to the server for event connections
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Guid ClientID
        {
            get { return _clientId; }
            set 
			{
				// The ID may still be changed while active if it was never set or if the value
				// does not change.
				if (Active && value != this.ClientID && this.ClientID != Guid.Empty) 
					throw new InvalidOperationException("ClientID cannot be changed while the server connection is open");
				_clientId = value;
			}
        }

        /// <summary>
        /// Specifies if the connection is currently established
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Connected
        {
			get { return _worker.IsConnected; }
		}
		#endregion

		#region Timeouts
		/// <summary>
		/// Specifies the maximum time to wait when connecting to the server URL.
		/// </summary>
		[Category("Channel")]
		[DefaultValue(10000)]
		public int ConnectTimeout
		{
			get { return _worker.ConnectTimeout; }
			set { _worker.ConnectTimeout = value; }
		}

		/// <summary>
		/// Specifies the maximum time to wait for the API messages to be send and received
		/// </summary>
		[Category("Channel")]
		[DefaultValue(60000)]
        public int RequestTimeout
        {
            get { return _worker.RequestTimeout; }
            set { _worker.RequestTimeout = value; }
        }

		[Category("Channel")]
		[DefaultValue(10000)]
		public int HttpTimeout
		{
			get { return _worker.HttpTimeout; }
			set { _worker.HttpTimeout = value; }
		}
		#endregion

		/// <summary>
		/// Gets and sets the user agent to present for outgoing requests 
		/// </summary>
		[Category("Channel")]
		public string UserAgent
		{
			get { return _worker.UserAgent; }
			set { _worker.UserAgent = value; }
		}

		/// <summary>
		/// Specifies if the connection is currently active. The connection is automatically activated when it is needed
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Active
        {
			get { return _active; }
			set 
			{
				// Activate and Deactivate run only on a real change of state.
				if (_active == value)
					return;
				if (value)
					Activate();
				else
					Deactivate();
			}
        }

        /// <summary>
        /// The maximum size of a package which can be received
        /// </summary>
	    [DefaultValue(10485760)]
	    public int MaxPackageSize
	    {
		    get { return _worker.MaxPackageSize; }
            set { _worker.MaxPackageSize = value; }
	    }

        string StrippedTargetUrl
        {
            get
            {
                if (TargetUri.Scheme.StartsWith("superhttp", StringComparison.OrdinalIgnoreCase)) {
                    string result = TargetUrl;
                    return result.Substring(5, result.Length - 5);
                }
                return TargetUrl;
            }
        }
	    #endregion

        /// <summary>
        /// The connection is checked and opened on demand in BeforeDispatch instead.
        /// </summary>
        protected override void CheckChannelStatus() {} // do nothing

        // inner properties for worker
        internal bool _HasAfterReceiveStream { get { return HasAfterReceiveStream; } }
        internal void _TriggerAfterReceiveStream(ref Stream stream) { TriggerAfterReceiveStream(ref stream); }

        /// <summary>
        /// Activates the channel and waits until it is connected to the service
        /// </summary>
		public void WaitConnected()
        {
			Active = true;
			_worker.WaitConnected(false);
		}

        /// <summary>
        /// Used to copy channel properties subclasses
        /// </summary>
        protected override void CopyProperties(ClientChannel source)
        {
            base.CopyProperties(source);
            SuperHttpClientChannel chan = source as SuperHttpClientChannel;
			if (chan == null)
			    return;
            MaxPackageSize = chan.MaxPackageSize;
            RequestTimeout = chan.RequestTimeout;
            UseEventThreadPool = chan.UseEventThreadPool;
            // A pool the source created itself is not shared. The copy gets null and creates its
            // own on activation. An external pool is shared and stays unowned.
            EventThreadPool = chan._ownsThreadPool ? null : chan.EventThreadPool;
			_ownsThreadPool = false;
            ConnectTimeout = chan.ConnectTimeout;
        }

        protected override void BeforeDispatch(IMessage message)
        {
            // The first message's ID is adopted before activation, which would otherwise generate
            // a new one.
            if (ClientID == Guid.Empty)
                ClientID = message.ClientID;
            if (!Connected)
            {
                Active = true;
                _worker.WaitConnected(true); // blocks as configured, for request 'real' or events
            }

            // Every message carries the same ID the worker was activated with.
            message.ClientID = ClientID;
            base.BeforeDispatch(message);
        }

        /// <summary>
        /// Sends a request and fills the response buffer with the result
        /// </summary>
        protected override void IntDispatch(Stream request, IMessage response)
        {
            TriggerBeforeSendStream(ref request);
            _worker.DispatchMessage(request, response);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The worker is stopped before its event pool is disposed. Only a pool this
                // channel created is disposed.
                Active = false;
				if (_ownsThreadPool && EventThreadPool != null)
					EventThreadPool.Dispose();
            }
            base.Dispose(disposing);
        }

        private void Activate()
        {
            // The ID must exist before the worker is activated with it.
            if (ClientID == Guid.Empty)
                ClientID = Guid.NewGuid();
            if (EventThreadPool == null && UseEventThreadPool)
            {
                EventThreadPool = new ThreadPool();
                // The flag is set after the property assignment because the EventThreadPool setter
                // clears it.
                _ownsThreadPool = true;
            }
			_active = true;
			_worker.Activate(StrippedTargetUrl, ClientID);
        }

        private void Deactivate()
        {
			_active = false;
            _worker.Deactivate();
        }


        public Rodl.RodlLibrary RetrieveRodl()
        {
            // This works without activating the channel. The ID passed may be empty if no
            // activation or dispatch has happened yet.
            return _worker.RetrieveRodl(StrippedTargetUrl, ClientID);
        }

        public void RegisterEventReceiver(IEventReceiver receiver)
        {
            _worker.RegisterEventReceiver(receiver);
        }

        public void UnregisterEventReceiver(IEventReceiver receiver)
        {
            _worker.UnregisterEventReceiver(receiver);
        }
    }
}
