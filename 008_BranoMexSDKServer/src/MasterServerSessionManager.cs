/*
 * Stores sessions out of process by delegating to a remote IROSessionManager proxy, reached
 * through the assigned ClientChannel with a BinMessage. Setting Channel builds the proxy and
 * pushes the current Timeout to it. Clearing Channel drops the proxy, after which lookups return
 * null and saves, deletes and counts do nothing. A session found remotely is rebuilt as a
 * MasterServerSession from the stored times and data blob, while a newly created one is marked
 * IsNew. ReleaseSession writes the values back, creating or updating the remote record, or deletes
 * the record if the session was disposed. Local expiry is off: no timeout timer runs and
 * ExpireSessions does nothing.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace BranoMex.SDK.Server
{
	[LicenseProvider(typeof(ROLicenseProvider))]
	public class MasterServerSessionManager : SessionManager
	{
		public MasterServerSessionManager()
		{
			fMessage = new BinMessage();
		}

		public MasterServerSessionManager(IContainer container) : this()
		{
			container.Add(this);
		}
		
		public override bool IsOutOfProcess
		{
			get {return true;}
		}

		protected override bool NeedsSessionTimeoutTimer 
		{
			get {return false;}
		}

		public override int Timeout 
		{
			get {return base.Timeout;}
			set
			{
				// The proxy receives the new timeout only when the value actually changes and the
				// component is outside the designer.
				if (Timeout != value)
				{
					base.Timeout = value;
					if (!DesignMode)
						if (fSessions != null)
							fSessions.SetTimeout(value);
				}
			}
		}

		public MasterServer.IROSessionManager SessionManager
		{
			get {return fSessions;}
		}

		public ClientChannel Channel
		{
			get {return fChannel; }
			set 
			{
				fChannel = value;
				if (value == null)
					fSessions = null;
				else 
				{
					if (!DesignMode)
					{
						fSessions = MasterServer.CoROSessionManager.Create(fMessage, Channel);
						fSessions.SetTimeout(Timeout);
					}
				}
			}
		}

		protected override ISession CreateNewSession(Guid sessionId)
		{
			MasterServerSession result = new MasterServerSession(sessionId);
			result.IsNew = true;
			result.LastAccessed = DateTime.Now;
			result.Created = result.LastAccessed;
			TriggerOnSessionCreated(result);
			return result;
		}

		public override void ExpireSessions(){}

		protected override ISession LocateExistingSession(Guid sessionId)
		{
			if (fSessions != null)
			{
				// Session identifiers are sent in the braced "B" Guid format, and every remote
				// call here uses that same format so the keys match.
				MasterServer.TROUserSession dbSession = fSessions.ReadSession(sessionId.ToString("B"));
				if (dbSession != null)
				{
                    // The blob is rewound first because LoadFromStream reads from the stream's
                    // current position.
                    dbSession.Data.Position = 0;
					MasterServerSession session = new MasterServerSession(sessionId);
					session.Created = dbSession.Created;
					session.LastAccessed = dbSession.LastAccessed;
					session.LoadFromStream(dbSession.Data);
					return session;
				}
			}
			return null;
		}

		public override void ReleaseSession(ISession session)
		{
			if (fSessions != null)
			{
				if (!(session is MasterServerSession))
					throw new ArgumentException("Invalid session", "session");
				MasterServerSession TempSession = ((MasterServerSession)session);
				if (TempSession.Disposed)
					fSessions.DeleteSession(TempSession.SessionID.ToString("B"));
				else
				{
					// The temporary Binary is disposed in the finally block even when SaveToStream
					// or the remote call throws.
					Types.Binary data = new Types.Binary();
					try 
					{
						TempSession.SaveToStream(data);
						if (TempSession.IsNew)
							fSessions.CreateSession(TempSession.SessionID.ToString("B"), data);
						else
							fSessions.UpdateSession(TempSession.SessionID.ToString("B"), data);
					}
					finally
					{
						if (data != null)
							data.Dispose();
					}
				}
			}
		}

		protected override int SessionCount 
		{
			get 
			{
				if (fSessions != null)
					return fSessions.GetSessionCount();
				else
					return 0;
			}
		}

		public override void DestroySession(Guid sessionId) 
		{
			if (fSessions != null)
				fSessions.DeleteSession(sessionId.ToString("B"));
		}

		private BinMessage fMessage;
		private MasterServer.IROSessionManager fSessions;
		private ClientChannel fChannel;
	}
}
