/*
 * Data holders for channel packages: a base with an id and payload bytes, an outgoing form adding
 * ack state, a no-ack error code and a wait event, and an event form adding a time. The channel
 * treats a negative id on an incoming package as a broadcast event.
 */
using System;
using System.Threading;

namespace BranoMex.SDK
{
	public delegate void InvalidClientIdHandler(object sender, InvalidClientIdHandlerArgs e);

	public enum SCAckState : int
	{
		None = 0,
		Ack = 1,
		NoAck = 2
	}

	public class SCPackage
	{
		private int fId;
		private byte[] fData;

		public SCPackage()
		{}

		public int Id
		{
			get { return fId; }
			set { fId = value; }
		}

		public byte[] Data
		{
			get { return fData; }
			set { fData = value; }
		}
	}

	public class SCOutgoingPackage : SCPackage
	{
		private SCAckState fState;
		private int fNoAckError;
		private AutoResetEvent fEvent;

		public SCOutgoingPackage()
		{}

		public SCAckState State
		{
			get { return fState; }
			set { fState = value; }
		}

		public int NoAckError
		{
			get { return fNoAckError; }
			set { fNoAckError = value; }
		}

		public AutoResetEvent Event
		{
			get { return fEvent; }
			set { fEvent = value; }
		}
	}

	public class SCEventPackage : SCOutgoingPackage
	{
		private DateTime fTime;

		public DateTime Time
		{
			get { return fTime; }
			set { fTime = value; }
		}
	}
}
