using System;
using System.Collections;
using System.IO;
using BranoMex.InternetPack;
using BranoMex.SDK;
using System.Net;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
	#region SCServerWorker

    /// <summary>
    /// SCServerWorker handles one client connection of a super TCP server channel.
    /// </summary>
    public class SCServerWorker : SuperTcpChannelWorker, IIpServerChannelInfo
	{
        #region EventDispatcher
        /// <summary>
        /// Sends the queued event streams of one worker to its client, one at a time, oldest first.
        /// </summary>
        private class EventDispatcher
        {
            private readonly SCServerWorker fOwner;

            public EventDispatcher(SCServerWorker worker)
            {
                fOwner = worker;
            }

            /// <summary>
            /// The pool argument is never used, so this can also run on the caller's thread when
            /// events are blocking.
            /// </summary>
            public void Execute(ThreadPool pool)
            {
                //Queue For Multithreaded Channel
                Stream stream = null;
                IMessageQueue queue = fOwner.fQueue;

                // The queue is only assigned once the client Guid is known, so before that there
                // is nothing to deliver.
                if (queue == null)
                {
                    // Clients might not be registered yet
                    // missed events will be sent again after registering
                    return;
                }

                while (true)
                {
                    try
                    {
                        try
                        {
                            // The queue lock is held only while peeking, so the send below never
                            // runs with the queue locked.
                            try
                            {
                                queue.Lock();
                                stream = queue.Count == 0 ? null : queue.PeekMessage();
                            }
                            finally
                            {
                                queue.Unlock();
                            }

                            // Clearing the flag under the owner lock lets the next incoming event
                            // schedule a fresh dispatch run.
                            if (stream == null)
                            {
                                lock (fOwner)
                                {
                                    fOwner.fInEventQueue = false;
                                }
                                break;
                            }

                            byte[] data = new byte[stream.Length];
                            stream.Position = 0;
                            stream.Read(data, 0, data.Length);
                            // Channel 0 is used for every event package sent from here.
                            fOwner.SendPackage(0, data);
                        }
                        catch (SuperChannelTooLargeException)
                        {
                            //stream too large - skip it!
                        }

                        // The message is popped even when it was too large to send, so one
                        // oversized event cannot stall the queue forever.
                        try
                        {
                            queue.Lock();
                            //pop stream off queue right away. Since we're not awaiting ack or clientcache we don't need to keep that any longer...
                            //like this, our queueretention is MUCH better as only the actually pending events are retained, not the sent ones awaiting
                            if (queue.Count > 0)
                                queue.PopMessage();
                        }
                        finally
                        {
                            queue.Unlock();
                        }
                    }
                    catch (SuperChannelException)
                    {
                        break;
                    }
                }
            }
        }
        #endregion EventDispatcher

        public SCServerWorker()
		{
			InEventQueue = false;
			fEventDispacher = new EventDispatcher(this);
		}

		#region MaxPackageLen

        /// <summary>
        /// The package size limit comes from the server channel that owns the listener, not from
        /// the worker.
        /// </summary>
        public override int MaxPackageLen
		{
			get { return ((SuperChannelServerListener)Owner).Owner.MaxPackageSize; }
		}
		#endregion MaxPackageLen

		#region IncomingData

        /// <summary>
        /// The incoming data is forward to the owner (owner needs to do process this data)
        /// </summary>
        protected override void IncomingData(SCPackage package)
		{
			((SuperChannelServerListener)Owner).Owner.IncomingData(this, package);
		}

		#endregion IncomingData

		#region LocalEndPoint, etc

		#region ServerChannel
		public ServerChannel ServerChannel
		{
			get { return ((SuperChannelServerListener) Owner).Owner; }
		}
		#endregion ServerChannel

		#region InEventQueue
		public bool InEventQueue
		{
			get { return fInEventQueue; }
			set { fInEventQueue = value; }
		}

        #endregion InEventQueue

        #region IncomingEvent

        /// <summary>
        /// To signal an incoming event
        /// </summary>
        private void IncomingEvent(IMessageQueue queue, Stream data)
		{
			// With blocking events, the queue is drained on the calling thread and the thread pool
			// is skipped.
			if(((SuperChannelServerListener)Owner).Owner.BlockingEvents) {
				fEventDispacher.Execute(null);
				return;
			}

			// Note: don't do queue.Lock();  because ThreadPool.QueueItem->RecycleOrDestroyIdleWokerThreads->OnWorkerDeath->DestroyClient->Done   might cause deadlock!
			lock (this)
			{
				if (InEventQueue)
					return;
				InEventQueue = true;
			}
			((SuperChannelServerListener)Owner).Owner.ThreadPool.QueueItem(fEventDispacher.Execute);
		}
		#endregion IncomingEvent

		#region LocalEndPoint
		/// <summary>
		/// LocalEndPoint provides the local endpoint of this connection. 
		/// </summary>
		public IPEndPoint LocalEndPoint
		{
			get
			{
				return (IPEndPoint) Connection.DataSocket.LocalEndPoint;
			}
		}
		#endregion LocalEndPoint

		#region DestEndPoint
		/// <summary>
		/// RemoteEndPoint provides the destination endpoint of this connection. 
		/// </summary>
		public IPEndPoint RemoteEndPoint
		{
			get
			{
				return (IPEndPoint)Connection.DataSocket.RemoteEndPoint;
			}
		}
		#endregion DestEndPoint

		#region Connection
		/// <summary>
		/// Connection provides a TCPConnection used by this worker to send & receive data. 
		/// </summary>
		public Connection Connection
		{
			get
			{
				return DataConnection;
			}
		}
		#endregion Connection

		#endregion LocalEndPoint, etc

		#region TimerCallack
		/// <summary>
		/// Any unacknowledged event older than AckWaitTimeout makes every waiting event be
		/// requeued, after which the worker is closed.
		/// </summary>
		protected override void TimerCallback(object state)
		{
			base.TimerCallback(state);

			if (!(fQueue is IEventNotification))
				return;

			// AckWaitTimeout is in milliseconds, so 5000 gives a limit of five seconds.
			TimeSpan max_wait = new TimeSpan(0, 0, 0, 0, AckWaitTimeout);

			bool timeout = false;
			lock (fWaitingForAskEvents)
			{
				foreach (SCEventPackage p in fWaitingForAskEvents.Values)
				{
					timeout = DateTime.Now - p.Time > max_wait;
					if (timeout)
						break;
				}
			}
			if (timeout)
			{
				lock (fWaitingForAskEvents)
				{
					//we can't delete while iterating, and we can't delete from hashtable while iterating over values:
					//not the most elegant way, but let's grab the keys to delete first...
					ArrayList keys = new ArrayList(fWaitingForAskEvents.Count);
					foreach (Guid key in fWaitingForAskEvents.Keys)
					{
						try
						{
							//so, we need to send them as they are - it's hashed with their Guid
							//and we don't have the clear message id. And we cannot call QueueMessage on the message (owner thread!), but we can
							//wrap the raw package again, then send the stream again
							SCEventPackage p = (SCEventPackage)fWaitingForAskEvents[key];
							// Only the raw package bytes are queued again, so on the next delivery
							// they are sent as a new event.
							fQueue.QueueMessage(new MemoryStream(p.Data));
							//now, note down the key for deleting from hashtable
							keys.Add(key);
						}
						catch
						{
						}
					}

					//and finally, remove them
					foreach (Guid key in keys)
					{
						fWaitingForAskEvents.Remove(key);
					}
				}
				Done();
			}
		}
		#endregion TimerCallack

		#region Done
		/// <summary>
		/// The queue handler is unregistered before base.Done so no new event dispatch starts
		/// during shutdown.
		/// </summary>
		public override void Done()
		{
			ICustomMessageQueueManagerHandler handler = MessageQueueManager.GlobalMessageQueueManager as ICustomMessageQueueManagerHandler;
			if (handler != null)
				handler.ClientUnregistered(ClientGuid, null);

			if (fQueue is IEventNotification)
				((IEventNotification)fQueue).UnregisterEvent(IncomingEvent);

			base.Done();
			// Clients is shared with DoSetup, so it is locked for both adding and removing.
			lock (((SuperChannelServerListener)Owner).Owner.Clients)
				((SuperChannelServerListener)Owner).Owner.Clients.Remove(this);
			((SuperChannelServerListener)Owner).Owner.TriggerOnDisconnected(this, ClientGuid);
		}
		#endregion Done

		#region DoSetup
		/// <summary>
		/// SkipAck and IsServer must be set before base.DoSetup runs the channel setup.
		/// </summary>
		protected override void DoSetup()
		{
            SkipAck = ((SuperChannelServerListener)Owner).Owner.SkipAck;
            IsServer = true;

			lock (((SuperChannelServerListener)Owner).Owner.Clients)
				((SuperChannelServerListener)Owner).Owner.Clients.Add(this);
			base.DoSetup();
		}
		#endregion DoSetup

		#region HaveGuid
		/// <summary>
		/// The queue only exists once the client Guid is known, so it is looked up here rather than
		/// in DoSetup.
		/// </summary>
		protected override void HaveGuid()
		{
			base.HaveGuid();

			if (MessageQueueManager.GlobalMessageQueueManager != null)
			{
				ICustomMessageQueueManagerHandler handler = MessageQueueManager.GlobalMessageQueueManager as ICustomMessageQueueManagerHandler;
				if (handler != null)
					handler.ClientRegistered(ClientGuid, null);

				fQueue = MessageQueueManager.GlobalMessageQueueManager.GetMessageQueue(ClientGuid);
				if (fQueue is IEventNotification)
					((IEventNotification)fQueue).RegisterEvent(IncomingEvent);
			}
			// An initial dispatch sends any events that were queued before this client registered.
			IncomingEvent(fQueue, null);
			((SuperChannelServerListener)Owner).Owner.TriggerOnConnected(this, ClientGuid);
		}
		#endregion HaveGuid

		private readonly EventDispatcher fEventDispacher;
		private IMessageQueue fQueue;
		private bool fInEventQueue;
	
	}

	#endregion SCServerWorker

	#region SuperChannelServerListener

	public class SuperChannelServerListener : AsyncServer
	{
		readonly SuperTcpServerChannel fOwner;

		public SuperChannelServerListener(SuperTcpServerChannel owner)
		{
			fOwner = owner;
		}

		#region Owner
		public SuperTcpServerChannel Owner
		{
			get { return fOwner; }
		}
		#endregion Owner

		#region GetWorkerClass
		public override Type GetWorkerClass()
		{
			return typeof (SCServerWorker);
		}
		#endregion GetWorkerClass
	}

	#endregion SuperChannelServerListener
}
