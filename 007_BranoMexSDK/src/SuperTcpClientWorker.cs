/*
 * Runs the client side of a SuperTcp connection for an IpSuperTcpClientChannel owner, passing
 * incoming packages, unknown no-ack errors and a received client id on to it. Setup clears the
 * connected flag and ConnectEvent, and SetupMainLoop sets both before raising the owner's
 * connected notification, so anyone waiting on ConnectEvent is released once the loop is ready.
 * When the worker finishes, it detaches from its owner and, if reconnection is enabled, keeps
 * dialing until a new worker replaces it.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace BranoMex.SDK
{
    internal sealed class SuperTcpClientWorker : SuperTcpChannelWorker
    {       
        /// <summary>
        /// Cleared in Done so later callbacks from this worker stop reaching the owner; each
        /// callback copies it to a local first.
        /// </summary>
        private IpSuperTcpClientChannel fOwner;
        /// <summary>
        /// Set when the idle timeout closes the link so that Done does not reconnect; Done clears
        /// it again.
        /// </summary>
        private bool fSkipReconnect;

        private readonly ManualResetEvent fConnectEvent;

        public SuperTcpClientWorker(IpSuperTcpClientChannel owner) : base(owner)
        {
            fConnectEvent = new ManualResetEvent(false);
            fOwner = owner;
        }

        private bool connected;

        public bool Connected
        {
          get
          {
            return connected;
          }
          set
          {
            connected = value;
          }
        }

        public ManualResetEvent ConnectEvent
        {
          get
          {
            return fConnectEvent;
          }
        }

        protected override void UnknownNoAck(int id, byte errorCode)
        {
          fOwner?.UnknownNoAck(id, errorCode);
        }
        
        public override void Done()
        {
            base.Done();

            var tempowner = fOwner;

            if (tempowner == null)
                return;

            // Only the worker the owner currently holds may detach and reconnect, so a stale
            // worker cannot clear a newer replacement.
            if (!tempowner.CheckWorker(this))
                return;

            fOwner = null;

            tempowner.SetWorker(null);

            tempowner.TriggerDisconnected();

            while (tempowner.Active
                && tempowner.AutoReconnect && !fSkipReconnect)
            {
              Thread.Sleep(tempowner.ReconnectTimeout);

              try
              {
                var conn = tempowner.TcpClient.Connect(tempowner.Hostname, tempowner.Port);
                var worker = new SuperTcpClientWorker(tempowner);

                worker.DataConnection = conn;
                worker.SkipAck = tempowner.SkipAck;
                worker.AckWaitTimeout = tempowner.AckWaitTimeout;
                worker.ClientId = tempowner.ClientID;

                worker.Setup();
                worker.connected = true;

                tempowner.SetWorker(worker);
              }
              catch (Exception)
              {
                // Any connect or setup failure waits another ReconnectTimeout and retries; the
                // loop ends on success, or once the owner is inactive or has auto-reconnect off.
                continue;
              }
              break; // Don't continue when we do is connected                     
            }

            fConnectEvent.Reset();
            fSkipReconnect = false;
        }

        public override int MaxPackageLen
        {
            get { return fOwner.MaxPackageSize; }
        }

        protected override void SetupMainLoop()
        {            
            base.SetupMainLoop();

            this.connected = true;
            this.fConnectEvent.Set();

            fOwner?.TriggerConnected();
        }

        public override void Setup()
        {
            IsServer = false;
            connected = false;
            this.fConnectEvent.Reset();
            base.Setup();
        }

        protected override void IncomingData(SuperTcpPackage package)
        {
            fOwner?.IncomingData(package);
        }

        protected override void SetupClientConnection()
        {
            var tempowner = fOwner;
            if (tempowner == null || tempowner.ClientID == ClientId)
                return;
                
            tempowner.ClientID = ClientId;
        }

        protected override void TimerCallback(object state)
        {        
            var tempowner = fOwner;
            if (tempowner == null)
                return;

            base.TimerCallback(state);

            if (tempowner.IdleTimeoutMinutes > 0)
            {
                // Counts whole minutes since the last data, truncated: with a 5-minute limit, 5.9
                // idle minutes gives 5 and disconnects, while 4.9 gives 4 and does not.
                int IdleTimeoutMin = (int)(DateTime.UtcNow - LastData).TotalMinutes;

                if (IdleTimeoutMin >= tempowner.IdleTimeoutMinutes)
                {
                    fSkipReconnect = true;
                    DataConnection.Disconnect();
                }
            }
        }     
    }
}
