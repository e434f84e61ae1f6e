using System;
using System.Collections.Generic;
using System.IO;
using BranoMex.SDK.Types;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Keeps the sessions on an Olympia session server reached through Channel, so that several
  /// server processes share them; NetworkServer makes it for SessionManager type="Olympia". A
  /// session is stored there when it is made and saved again when a call releases it changed;
  /// the Olympia server expires sessions after its timeout. Session and application ids go over
  /// the wire in the braced "B" Guid format.
  /// </summary>
  public class OlympiaServerSessionManager : SessionManager
  {
    public OlympiaServerSessionManager()
      : base(true, false)
    {
      MaxPoolSize = 25;
    }

    public Guid ApplicationId { get; set; }
    public IClientChannel Channel { get; set; }
    public int MaxPoolSize { get; set; }

    public override bool IsOutOfProcess
    {
      get { return true; }
    }

    protected override bool NeedsSessionTimeoutTimer
    {
      get { return false; }
    }

    /// <summary>A proxy of its own a call, so that calls from several threads don't share a message.</summary>
    private IOlympiaSessionManager Olympia
    {
      get { return new OlympiaSessionManager_Proxy(new BinMessage(), Channel); }
    }

    private string Application
    {
      get { return ApplicationId.ToString("B"); }
    }

    protected override int SessionCount
    {
      get { return Olympia.GetSessionCount(Application); }
    }

    protected override ISession CreateNewSession(Guid sessionId)
    {
      var session = new OlympiaServerSession(sessionId, true);
      Olympia.CreateSession(sessionId.ToString("B"), Application, Save(session));
      TriggerOnSessionCreated(new SessionEventArgs(session));
      return session;
    }

    protected override ISession LocateExistingSession(Guid sessionId, bool updateTime)
    {
      var olympia = Olympia;
      var stored = olympia.ReadSession(sessionId.ToString("B"));
      if (stored == null)
        return null;
      var session = new OlympiaServerSession(sessionId, false);
      session.Created = stored.Created;
      session.LastAccessed = stored.LastAccessed;
      if (stored.Data != null)
      {
        stored.Data.Position = 0;
        session.LoadFromStream(stored.Data);
      }
      if (updateTime)
        olympia.TouchSession(sessionId.ToString("B"));
      return session;
    }

    protected override void InternalDestroySession(Guid sessionId)
    {
      Olympia.DeleteSession(sessionId.ToString("B"));
    }

    public override IList<Guid> GetAllSessions()
    {
      return Olympia.GetAllSessions(Application);
    }

    /// <summary>A session the call changed is saved on the Olympia server.</summary>
    public override void ReleaseSession(ISession session)
    {
      var stored = session as OlympiaServerSession;
      if (stored == null || stored.Disposed || !stored.IsChanged)
        return;
      Olympia.UpdateSession(stored.SessionID.ToString("B"), Save(stored));
    }

    public override void ExpireSessions()
    {
    }

    private static Binary Save(SerializableSession session)
    {
      var data = new Binary();
      session.SaveToStream(data);
      data.Position = 0;
      return data;
    }
  }
}
