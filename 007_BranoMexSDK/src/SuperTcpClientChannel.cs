/*
 * Client channel that sends request messages to a server over one TCP connection and matches
 * replies by package id. Setting Active, directly or on demand before a dispatch, creates an
 * SCClientWorker, and callers then wait on its connect event. Each request is sent as a package
 * and recorded as a WaitingRequest in a shared list. The worker's incoming-data and no-ack
 * callbacks look the entry up by id and wake either a blocked synchronous caller or an
 * AsyncDispatcher. Packages with negative ids are broadcast events, queued to a thread pool that
 * hands the bytes to every registered receiver under a reader lock.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.CodeDom;
using BranoMex.InternetPack;
using BranoMex.InternetPack.Messaging;
using BranoMex.InternetPack.Http;
using BranoMex.Utils;
using BranoMex.SDK.Exceptions;


namespace BranoMex.SDK
{
	public class SuperTcpClientChannel : ClientChannel, IRodlAccess, IActiveEventChannel, IMultiThreadAwareChannel, ISupportInitialize
	{
		#region Consts
		/// <summary>
		/// Milliseconds to wait for the receiver-list lock; the request and connect timeouts are
		/// milliseconds as well, being passed to WaitOne.
		/// </summary>
		private const int DEFAULT_LOCK_TIMEOUT = 10000;
		private const int DEFAULT_PORT = 8095;
		private const string DEFAULT_HOSTNAME = "localhost";
		private const int DEFAULT_TIMEOUT = 60000;
		private const int DEFAULT_CONNECT_TIMEOUT = 10000;
		#endregion

		#region Fields
		private ReaderWriterLock fLock = new ReaderWriterLock();
		private int fMaxPackageSize;
		private Guid fClientGuid;
		private EventHandler fOnConnected;
		private EventHandler fOnDisconnected;
		private TcpClient fTcpClient;
		private int fPort;
		private string fHostname;
		private int fRequestTimeout;
		private bool fAutoReconnect;
		private int fReconnectTimeout;
		private int fIdleTimeoutMinutes;
		private IThreadPool fEventThreadPool;
		private bool fOwnsThreadPool;
		private bool fSkipAck;
		private int fConnectTimeout;
		private bool fActive;
		private int fAckWaitTimeout;

		/// <summary>
		/// Current connection worker; the worker's reconnect loop replaces it and its Done clears
		/// it, so readers copy it to a local before use.
		/// </summary>
		internal SCClientWorker fWorker;
		/// <summary>
		/// Requests awaiting a reply; every access is under a lock on this list, shared with the
		/// worker's callback threads.
		/// </summary>
		private ArrayList fWaitingRequests;

		private LinkedList<IEventReceiver> fEventReceiverList;
		private bool fInitializing;
		/// <summary>
		/// Holds an Active value set during initialization, applied in EndInit.
		/// </summary>
		private bool fMustActivate;
		#endregion

		#region Construction/Destruction
		// Constructors
		public SuperTcpClientChannel()
			: base()
		{
			fTcpClient = new TcpClient();

			base.TargetUri = ClientChannel.BuildTargetUri("supertcp", DEFAULT_HOSTNAME, DEFAULT_PORT, "bin");
			fPort = DEFAULT_PORT;
			fHostname = DEFAULT_HOSTNAME;
			fAutoReconnect = true;
			fReconnectTimeout = 500;
			fRequestTimeout = DEFAULT_TIMEOUT;
			MaxPackageSize = 1048576;
			ConnectTimeout = DEFAULT_CONNECT_TIMEOUT;
			AckWaitTimeout = DEFAULT_TIMEOUT;

			fWaitingRequests = new ArrayList();
			fEventReceiverList = new LinkedList<IEventReceiver>();
		}

		public SuperTcpClientChannel(IContainer container)
			: this()
		{
			container.Add(this);
		}
		#endregion

		#region Public properties
		[DefaultValue(1048576), Category("Server")]
		public int MaxPackageSize
		{
			get { return fMaxPackageSize; }
			set { fMaxPackageSize = value; }
		}

		public Guid ClientGuid
		{
			get { return fClientGuid; }
			set { fClientGuid = value; }
		}

		[Category("Channel")]
		public event EventHandler OnConnected
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { fOnConnected = (EventHandler)Delegate.Combine(fOnConnected, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { fOnConnected = (EventHandler)Delegate.Remove(fOnConnected, value); }
		}

		[Category("Channel")]
		public event EventHandler OnDisconnected
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { fOnDisconnected = (EventHandler)Delegate.Combine(fOnDisconnected, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { fOnDisconnected = (EventHandler)Delegate.Remove(fOnDisconnected, value); }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TcpClient TcpClient
		{
			get { return fTcpClient; }
		}

		[Category("Channel"), DefaultValue(DEFAULT_PORT)]
		public int Port
		{
			get { return fPort; }
			set
			{
				fPort = value;
				// Writes base.TargetUri directly so the overridden setter does not run again; the
				// scheme, host and path of the current URI are kept.
				base.TargetUri = BuildTargetUri(TargetUri.Scheme, TargetUri.Host, value, TargetUri.AbsolutePath);
			}
		}

		[DefaultValue(DEFAULT_HOSTNAME), Category("Channel")]
		public string Hostname
		{
			get { return fHostname; }
			set
			{
				fHostname = value;
				base.TargetUri = BuildTargetUri(TargetUri.Scheme, value, TargetUri.Port, TargetUri.AbsolutePath);
			}
		}

		[DefaultValue(DEFAULT_TIMEOUT), Category("Channel")]
		public int RequestTimeout
		{
			get { return fRequestTimeout; }
			set { fRequestTimeout = value; }
		}

		[DefaultValue(true), Category("Channel")]
		public bool AutoReconnect
		{
			get { return fAutoReconnect; }
			set { fAutoReconnect = value; }
		}

		[DefaultValue(500), Category("Channel")]
		public int ReconnectTimeout
		{
			get { return fReconnectTimeout; }
			set { fReconnectTimeout = value; }
		}

		[DefaultValue(0), Category("Channel")]
		public int IdleTimeoutMinutes
		{
			get { return fIdleTimeoutMinutes; }
			set { fIdleTimeoutMinutes = value; }
		}

		[Category("Channel")]
		public IThreadPool EventThreadPool
		{
			get { return fEventThreadPool; }
			set
			{
				// A pool assigned here belongs to the caller, so Dispose will not dispose it;
				// DoStart only creates and owns a pool when none is set.
				fOwnsThreadPool = false;
				fEventThreadPool = value;
			}
		}

		[DefaultValue(false), Category("Channel")]
		public bool SkipAck
		{
			get { return fSkipAck; }
			set { fSkipAck = value; }
		}

		[DefaultValue(DEFAULT_CONNECT_TIMEOUT), Category("Channel")]
		public int ConnectTimeout
		{
			get { return fConnectTimeout; }
			set { fConnectTimeout = value; }
		}

		[DefaultValue(false)]
		public bool Active
		{
			get { return fActive; }
			set
			{
				// During designer initialization the value is only stored. Otherwise only real
				// transitions act, so setting true twice connects once. fActive changes before
				// DoStart or DoStop, which lets the worker's reconnect loop see the channel as
				// inactive during a stop.
				if (fInitializing)
				{
					fMustActivate = value;
				}
				else
				{
					if (fActive && !value)
					{
						fActive = false;
						DoStop();
					}
					else if (!fActive && value)
					{
						fActive = true;
						DoStart();
					}
				}
			}
		}

		public bool Connected
		{
			get
			{
				// No worker means not connected; otherwise the worker's own flag is read under a
				// lock on that worker.
				SCClientWorker lWorker = fWorker;
				if (lWorker != null)
					lock (lWorker) return lWorker.Connected;
				else
					return false;
			}
		}

		[DefaultValue(DEFAULT_TIMEOUT), Category("Channel")]
		public int AckWaitTimeout
		{
			get { return fAckWaitTimeout; }
			set { fAckWaitTimeout = value; }
		}

		#region Overrides properties
		[Category("Channel")]
		public override Uri TargetUri
		{
			get { return base.TargetUri; }
			set
			{
				base.TargetUri = value;
				int aPort = value.Port;
				// A URI with no port (-1) or port 0 falls back to the default port so the field never holds 0.
				fPort = aPort <= 0 ? DEFAULT_PORT : aPort;
				fHostname = value.Host;
			}
		}
		#endregion
		#endregion

		#region Public Methods
		public override object Clone()
		{
			SuperTcpClientChannel result = new SuperTcpClientChannel();
			result.CopyProperties(this);
			return result;
		}

		protected override void CopyProperties(ClientChannel source)
		{
			base.CopyProperties(source);

			SuperTcpClientChannel channel = source as SuperTcpClientChannel;
			// Event subscribers are copied as well, so a clone raises connect events to the same
			// handlers; the thread pool goes through its property, so the clone shares it without
			// owning it.
			MaxPackageSize = channel.MaxPackageSize;
			ClientGuid = channel.ClientGuid;
			fOnConnected = channel.fOnConnected;
			fOnDisconnected = channel.fOnDisconnected;
			RequestTimeout = channel.RequestTimeout;
			AutoReconnect = channel.AutoReconnect;
			ReconnectTimeout = channel.ReconnectTimeout;
			IdleTimeoutMinutes = channel.IdleTimeoutMinutes;
			EventThreadPool = channel.EventThreadPool;
			SkipAck = channel.SkipAck;
			ConnectTimeout = channel.ConnectTimeout;
			AckWaitTimeout = channel.AckWaitTimeout;
		}

		public void RegisterEventReceiver(IEventReceiver receiver)
		{
			// A writer lock makes registration wait for any broadcast currently iterating the
			// list; a receiver already present is not added twice.
			fLock.AcquireWriterLock(DEFAULT_LOCK_TIMEOUT);
			try
			{
				if (!fEventReceiverList.Contains(receiver)) fEventReceiverList.AddLast(receiver);
			}
			finally
			{
				fLock.ReleaseWriterLock();
			}
		}

		public void UnregisterEventReceiver(IEventReceiver receiver)
		{
			fLock.AcquireWriterLock(DEFAULT_LOCK_TIMEOUT);
			try
			{
				if (fEventReceiverList.Contains(receiver)) fEventReceiverList.Remove(receiver);
			}
			finally
			{
				fLock.ReleaseWriterLock();
			}
		}

		protected override void BeforeDispatch(IMessage message)
		{
			base.BeforeDispatch(message);

			// Connects on first use. If the worker is not ready within ConnectTimeout, the
			// dispatch fails before anything is sent; example: with the default 10000, a worker
			// whose main loop has not started after ten seconds gives a Timeout exception.
			Active = true;
			SCClientWorker lWorker = fWorker;
			if (lWorker == null)
				throw new SuperChannelException("Could not connect");
			if (!lWorker.ConnectEvent.WaitOne(fConnectTimeout, false))
				throw new SuperChannelException("Timeout");

			message.ClientID = fClientGuid;
		}

		internal void TriggerConnected()
		{
			if (fOnConnected != null) fOnConnected.Invoke(this, EventArgs.Empty);
		}

		internal void TriggerDisconnected()
		{
			if (fOnDisconnected != null) fOnDisconnected.Invoke(this, EventArgs.Empty);
		}

		protected virtual void DoStart()
		{
			// The pool is created on demand and marked as owned so Dispose releases it.
			if (fEventThreadPool == null)
			{
				fOwnsThreadPool = true;
				fEventThreadPool = new ThreadPool();
			}

			fWorker = new SCClientWorker(this);
			fWorker.SkipAck = fSkipAck;
			fWorker.AckWaitTimeout = fAckWaitTimeout;
			fWorker.Connected = true;
			fWorker.ClientGuid = fClientGuid;
			try
			{
				// On a failed connect, Active goes back to false so a later dispatch tries again,
				// and the exception reaches whoever set Active.
				fWorker.DataConnection = fTcpClient.Connect(fHostname, fPort);
			}
			catch
			{
				fActive = false;
				throw;
			}
			fWorker.Setup();
		}

		protected virtual void DoStop()
		{
			SCClientWorker lWorker = fWorker;
			if (lWorker == null)
				return;
			// The socket may already be closed or disposed; those errors are ignored so Done still
			// runs and clears the channel's worker.
			try
			{
				lWorker.DataConnection.Disconnect();
			}
			catch (ObjectDisposedException) { }
			catch (System.Net.Sockets.SocketException) { }
			lWorker.Done();
		}

		protected override IClientAsyncResult BeginDispatch(IMessage message, AsyncCallback callback, bool disposeChannel, object userData)
		{
			BeforeDispatch(message);

			// BeforeDispatch copied the channel guid, which may still be Guid.Empty, so a new guid
			// is made in that case.
			if (message.ClientID == Guid.Empty)
				message.ClientID = Guid.NewGuid();

			Stream lRequest = message.GetStream();
			TriggerBeforeSendStream(ref lRequest);
			// The request bytes are kept so AsyncDispatcher can resend the same data when a login
			// or exception handler asks for a retry.
			byte[] requestData = new byte[lRequest.Length];
			lRequest.Position = 0;
			lRequest.Read(requestData, 0, requestData.Length);
			AsyncDispatcher result = new AsyncDispatcher(this, message, callback, userData, requestData);

			WaitingRequest request;
			SCClientWorker lWorker = fWorker;
			if (lWorker == null)
				throw new SuperChannelException("No connection available");
			// Sending and adding the entry under the same lock as IncomingData means a fast reply
			// cannot be searched for before its entry exists.
			lock (fWaitingRequests)
			{
				int eventId = lWorker.SendPackage(0, requestData);
				// No wait event is created; completion comes only through HaveData, which calls
				// the dispatcher's Trigger.
				request = new WaitingRequest(eventId, false);
				request.HaveData += result.Trigger;
				result.fRequest = request;
				fWaitingRequests.Add(request);
			}
			return result;
		}

		protected override void IntDispatch(Stream request, IMessage response)
		{
			TriggerBeforeSendStream(ref request);
			byte[] requestData = new byte[request.Length];
			request.Position = 0;
			request.Read(requestData, 0, requestData.Length);

			WaitingRequest lRequest;
			SuperTcpChannelWorker lWorker = fWorker;
			if (lWorker == null)
				throw new SuperChannelException("No connection available");
			lock (fWaitingRequests)
			{
				int eventId = lWorker.SendPackage(0, requestData);
				lRequest = new WaitingRequest(eventId);
				fWaitingRequests.Add(lRequest);
			}
			try
			{
				// The wait result is ignored and success is judged by ResultData. The entry is
				// removed in every case, so a late reply finds no target.
				lRequest.Event.WaitOne(fRequestTimeout, false);
			}
			finally
			{
				lock (fWaitingRequests)
					fWaitingRequests.Remove(lRequest);
			}
			if (lRequest.ResultData == null)
			{
				// ResultError starts at -1 and changes only on a no-ack, so a plain timeout falls
				// to the default case; no-ack codes 0 and 3 get their own messages.
				switch (lRequest.ResultError)
				{
					case 0: throw new Exception("Message from server too large");
					case 3: throw new Exception("Queue full on server side");
					default: throw new Exception("Timeout waiting for a response"); // timeout
				}
			}

			lRequest.Event.Close();

			Stream lResponse = new MemoryStream(lRequest.ResultData);
			TriggerAfterReceiveStream(ref lResponse);
			lResponse.Position = 0;
			response.InitializeRead(this);
			response.ReadFromStream(lResponse);
		}

		protected internal virtual void IncomingData(SCPackage package)
		{
			// Negative ids are broadcasts; zero and above are replies to requests in the waiting
			// list.
			if (package.Id < 0)
			{
				// broadcast event
				if (fEventThreadPool == null)
					throw new Exception("No thread pool assigned");
				// The pool is locked while queueing, so concurrent packages queue one at a time;
				// the receivers run later on a pool thread.
				lock (fEventThreadPool)
					fEventThreadPool.QueueItem(new PooledEvent(package.Data, this).Callback);
			}
			else
			{
				// normal response
				WaitingRequest request;
				lock (fWaitingRequests)
				{
					request = null;
					for (int i = fWaitingRequests.Count - 1; i >= 0; i--)
					{
						if (((WaitingRequest)fWaitingRequests[i]).Id == package.Id)
						{
							request = (WaitingRequest)fWaitingRequests[i];
							break;
						}
					}
					// A reply whose entry is gone, for instance after its wait timed out, raises
					// here on the worker's thread.
					if (request == null)
						throw new Exception("Unknown target");

					request.ResultData = package.Data;
					// Triggered while the list is locked; an AsyncDispatcher's Trigger runs on
					// this thread and takes the same lock again, which Monitor allows for its
					// holder.
					request.Trigger();
				}
			}
		}

		protected override void CheckChannelBusy()
		{ }

		BranoMex.SDK.Rodl.RodlLibrary IRodlAccess.RetrieveRodl()
		{
			// Fetches the library description after connecting on demand, with the same send, wait
			// and remove steps as IntDispatch. No ResultError codes are told apart here, so any
			// missing reply is reported as a timeout.
			Active = true;
			WaitingRequest request;
			SCClientWorker lWorker = fWorker;
			if (lWorker == null)
				throw new SuperChannelException("No connection available");
			if (!lWorker.ConnectEvent.WaitOne(fConnectTimeout, false))
				throw new SuperChannelException("Timeout");

			byte[] requestData = new byte[] { 82, 79, 68, 76 }; // 'RODL'
			Stream lRequest = new MemoryStream(requestData);
			TriggerBeforeSendStream(ref lRequest);
			lock (fWaitingRequests)
			{
				int eventId = lWorker.SendPackage(0, requestData);
				request = new WaitingRequest(eventId);
				fWaitingRequests.Add(request);
			}
			try
			{
				request.Event.WaitOne(fRequestTimeout, false);
			}
			finally
			{
				lock (fWaitingRequests)
					fWaitingRequests.Remove(request);
			}
			if (request.Event != null)
				request.Event.Close();
			if (request.ResultData == null)
				throw new Exception("Timeout waiting for a response");
			Stream lResponse = new MemoryStream(request.ResultData);
			TriggerAfterReceiveStream(ref lResponse);
			lResponse.Position = 0;
			return new BranoMex.SDK.Rodl.RodlLibrary(lResponse);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Going inactive stops the worker before an owned pool is disposed; a pool set
				// through EventThreadPool is left to its owner.
				Active = false;
				if (fOwnsThreadPool)
					fEventThreadPool.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		internal void UnknownNoAck(int id, byte errorCode)
		{
			// Unlike IncomingData, an id with no waiting entry is ignored here. The error code is
			// stored without data, so the waiter's ResultError switch picks the message.
			lock (fWaitingRequests)
			{
				WaitingRequest waitingRequest = null;
				for (int i = fWaitingRequests.Count - 1; i >= 0; i--)
				{
					if (((WaitingRequest)fWaitingRequests[i]).Id == id)
					{
						waitingRequest = (WaitingRequest)fWaitingRequests[i];
						break;
					}
				}
				if (waitingRequest != null)
				{
					waitingRequest.ResultError = errorCode;
					waitingRequest.Trigger();
				}
			}
		}

		#region AsyncDispatcher class

		/// <summary>
		/// Tracks one asynchronous request. It counts as complete once fRequest is set to null
		/// after the reply is handled, and only then are the wait handle and callback signalled.
		/// </summary>
		private class AsyncDispatcher : IClientAsyncResult
		{
			private SuperTcpClientChannel fOwner;
			internal WaitingRequest fRequest;
			private IMessage fMessage;
			private AsyncCallback fCallback;
			private ManualResetEvent fWaitHandle;
			private Exception fException;
			private object fObject;
			private readonly byte[] fRetryStream;

			public AsyncDispatcher(SuperTcpClientChannel owner, IMessage message, AsyncCallback callback, object userData, byte[] retryStream)
			{
				fOwner = owner;
				fMessage = message;
				fCallback = callback;
				fObject = userData;
				fRetryStream = retryStream;
			}

			public IMessage Message
			{
				get
				{
					// Blocks until completion, then closes the wait handle and rethrows any stored
					// failure instead of returning the message.
					if (!IsCompleted)
						AsyncWaitHandle.WaitOne();
					lock (this)
					{
						if (AsyncWaitHandle != null)
						{
							AsyncWaitHandle.Close();
							fWaitHandle = null;
						}
					}
					if (fException != null)
						throw fException;
					return fMessage;
				}
			}

			internal void Trigger(object sender, EventArgs e)
			{
				// Runs on the worker thread that delivered the reply or no-ack. It removes its
				// entry, reads the reply into the message, and lets the channel's login and
				// exception handlers ask for a retry.
				bool retry = false;
				do
				{
					try
					{
						lock (fOwner.fWaitingRequests)
							fOwner.fWaitingRequests.Remove(fRequest);
						if (fRequest.ResultData == null)
						{
							switch (fRequest.ResultError)
							{
								case 0: throw new Exception("Message from server too large");
								case 3: throw new Exception("Queue full on server side");
								default: throw new Exception("Timeout waiting for a response"); // timeout
							}
						}

						Stream lResponse = new MemoryStream(fRequest.ResultData);
						fOwner.TriggerAfterReceiveStream(ref lResponse);
						lResponse.Position = 0;
						fMessage.InitializeRead(fOwner);
						fMessage.ReadFromStream(lResponse);
					}
					catch (SessionNotFoundException ex)
					{
						bool autoLogin;
						fOwner.TriggerOnLoginNeeded(ex, out autoLogin);
						if (autoLogin)
							retry = true;
						else
							fException = ex;
					}
					catch (Exception ex)
					{
						retry = false;
						fOwner.TriggerOnException(ex, out retry);
						if (!retry)
							fException = ex;
					}

					// A retry resends the saved bytes and reuses the same WaitingRequest with its
					// new id and cleared result, then returns without completing, so the loop body
					// runs once per reply.
					if (retry)
					{
						lock (fOwner.fWaitingRequests)
						{
							SCClientWorker lWorker = fOwner.fWorker;
							if (lWorker == null)
								throw new SuperChannelException("No connection");

							int eventId = lWorker.SendPackage(0, fRetryStream);
							fRequest.ResultError = 0;
							fRequest.ResultData = null;
							fRequest.Id = eventId;
							fOwner.fWaitingRequests.Add(fRequest);
						}
						// The resent reply calls Trigger again through HaveData.
						return;
					}
				} while (retry);

				// Clearing fRequest is what makes IsCompleted true, and it happens before the
				// handle is set so a woken waiter sees completion.
				fRequest = null;

				lock (this)
				{
					if (fWaitHandle != null)
						fWaitHandle.Set();
				}

				if (fCallback != null)
					fCallback(this);
			}

			#region Implementation of IAsyncResult
			public object AsyncState { get { return fObject; } }
			public WaitHandle AsyncWaitHandle
			{
				get
				{
					// Created on first use with a second check under the lock; if the request
					// already finished, the new handle is set at once so a late waiter does not
					// block.
					if (fWaitHandle != null)
						return fWaitHandle;
					lock (this)
					{
						if (fWaitHandle != null)
							return fWaitHandle;
						fWaitHandle = new ManualResetEvent(false);
						if (IsCompleted)
							fWaitHandle.Set();

						return fWaitHandle;
					}
				}
			}
			public bool CompletedSynchronously { get { return false; } }

			public bool IsCompleted
			{
				get { return fRequest == null; }
			}
			#endregion

			public void Dispose()
			{
			}
		}
		#endregion


		#region Helptypes
		/// <summary>
		/// Reply slot for one request id. Synchronous callers block on Event, while asynchronous
		/// ones leave it null and subscribe to HaveData. ResultError stays -1 unless a no-ack sets
		/// it.
		/// </summary>
		protected class WaitingRequest
		{
			private AutoResetEvent fEvent;
			private int fId;
			private byte[] fResultData;
			private int fResultError = -1;
			private EventHandler fOnHaveData;

			public AutoResetEvent Event { get { return fEvent; } }

			/// <summary>
			/// Sets the event first, then runs HaveData handlers on the calling thread.
			/// </summary>
			public void Trigger()
			{
				if (fEvent != null)
					fEvent.Set();
				if (fOnHaveData != null)
					fOnHaveData.Invoke(this, EventArgs.Empty);
			}
			
			public WaitingRequest(int id)
			{
				fId = id;
				fEvent = new AutoResetEvent(false);
			}

			public WaitingRequest(int id, bool createEvent)
			{
				fId = id;
				if (createEvent)
					fEvent = new AutoResetEvent(false);
			}

			public int ResultError
			{
				get { return fResultError; }
				set { fResultError = value; }
			}

			public int Id
			{
				get { return fId; }
				set { fId = value; }
			}

			public byte[] ResultData
			{
				get { return fResultData; }
				set { fResultData = value; }
			}

			public event EventHandler HaveData
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add { fOnHaveData = (EventHandler)Delegate.Combine(fOnHaveData, value); }
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove { fOnHaveData = (EventHandler)Delegate.Remove(fOnHaveData, value); }
			}
		}

		protected class PooledEvent
		{
			private readonly SuperTcpClientChannel fOwner;
			private readonly byte[] fData;

			public PooledEvent(byte[] packageData, SuperTcpClientChannel owner)
			{
				fOwner = owner;
				fData = packageData;
			}

			public void Callback(ThreadPool caller)
			{
				// The reader lock lets several broadcasts deliver at once while registration
				// changes wait. Each receiver gets its own stream over the same bytes, so one
				// receiver's reads do not move another's position.
				fOwner.fLock.AcquireReaderLock(DEFAULT_LOCK_TIMEOUT);
				try
				{
					foreach (var receiver in fOwner.fEventReceiverList)
					{
						receiver.Dispatch(new MemoryStream(fData));
					}
				}
				finally
				{
					fOwner.fLock.ReleaseReaderLock();
				}
			}
		}
		#endregion

		#region ISupportInitialize Members
		void ISupportInitialize.BeginInit()
		{
			fInitializing = true;
		}

		void ISupportInitialize.EndInit()
		{
			// Applies an Active value stored during initialization; a stored false is not applied,
			// leaving the channel inactive.
			fInitializing = false;
			if (fMustActivate)
				Active = true;
		}

		protected bool Initializing
		{
			get { return fInitializing; }
		}
		#endregion
	}
}
