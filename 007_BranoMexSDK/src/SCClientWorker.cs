/*
 * Runs the client side of one connection and forwards what it receives to the owning channel.
 * Incoming packages, unmatched no-acks and the client guid go back through the owner reference,
 * which Done clears so later callbacks are dropped. When the connection ends, Done raises the
 * disconnected event and, while the channel stays active with auto-reconnect on, keeps trying to
 * install a replacement worker. Setup resets the connect event and the main loop sets it, and
 * callers wait on it before sending.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using BranoMex.InternetPack;
using BranoMex.Utils;

namespace BranoMex.SDK
{
	public class SCClientWorker : SuperTcpChannelWorker
	{
		private SuperTcpClientChannel fOwner;
		private bool fSkipReconnect;
		private bool fConnected;
		private ManualResetEvent fConnectEvent;

		public SCClientWorker(SuperTcpClientChannel aOwner)
		{
			fConnectEvent = new ManualResetEvent(false);
			fOwner = aOwner;
		}

		public bool Connected
		{
			get { return fConnected; }
			set { fConnected = value; }
		}

		public ManualResetEvent ConnectEvent
		{
			get { return fConnectEvent; }
		}

		protected override void UnknownNoAck(int id, byte errorCode)
		{
			SuperTcpClientChannel lOwner = fOwner;
			if (lOwner != null)
				lOwner.UnknownNoAck(id, errorCode);
		}

		public override void Done()
		{
			base.Done();
			SuperTcpClientChannel lOwner = fOwner;
			if (lOwner == null)
				return;
			// A worker that has already been replaced does nothing here, so only the current
			// worker can disconnect the channel or start a reconnect.
			if (lOwner.fWorker != this)
				return;
			fOwner = null;
			lOwner.fWorker = null;
			lOwner.TriggerDisconnected();

			// Failed attempts are swallowed and retried after ReconnectTimeout; example: with the
			// channel's default of 500 ms, a server back after 2 seconds is reached at roughly the
			// fourth attempt. Setting the channel inactive ends the loop.
			while (lOwner.Active && lOwner.AutoReconnect && !fSkipReconnect)
			{
				Thread.Sleep(lOwner.ReconnectTimeout);
				try
				{
					Connection conn = lOwner.TcpClient.Connect(lOwner.Hostname, lOwner.Port);
					SCClientWorker worker = new SCClientWorker(lOwner);
					worker.DataConnection = conn;
					worker.SkipAck = lOwner.SkipAck;
					worker.AckWaitTimeout = lOwner.AckWaitTimeout;
					worker.ClientGuid = lOwner.ClientGuid;
					worker.Setup();
					worker.Connected = true;
					lOwner.fWorker = worker;
					break;
				}
				catch
				{
				}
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
			fConnected = true;
			fConnectEvent.Set();
			SuperTcpClientChannel lOwner = fOwner;
			if (lOwner == null)
				return;
			lOwner.TriggerConnected();
		}

		protected override void DoSetup()
		{
			IsServer = false;
			fConnected = false;
			fConnectEvent.Reset();

			base.DoSetup();
		}

		protected override void IncomingData(SCPackage package)
		{
			SuperTcpClientChannel lOwner = fOwner;
			if (lOwner == null)
				return;
			lOwner.IncomingData(package);
		}

		protected override void HaveGuid()
		{
			SuperTcpClientChannel lOwner = fOwner;
			if (lOwner == null)
				return;
			lOwner.ClientGuid = ClientGuid;
		}

		protected override void TimerCallback(object state)
		{
			SuperTcpClientChannel lOwner = fOwner;
			if (lOwner == null)
				return;
			base.TimerCallback(state);
			if (lOwner.IdleTimeoutMinutes > 0)
			{
				// TotalMinutes counts the whole span, so idle times of an hour or more are measured
				// in full.
				int delay = (int)(DateTime.Now - LastData).TotalMinutes;
				if (delay >= lOwner.IdleTimeoutMinutes)
				{
					// Marks this disconnect as deliberate so Done skips the reconnect loop.
					fSkipReconnect = true;
					DataConnection.Disconnect();
				}
			}
		}
	}

}
