using System;
using System.Collections.Generic;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Keeps the sessions on an Olympia session server reached through Channel, so that several
  /// server processes share them. NetworkServer makes it for SessionManager type="Olympia"; the
  /// talk with the Olympia server comes with the issue of the other session managers, and until
  /// then every session call fails with NotSupportedException.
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

    protected override int SessionCount
    {
      get { throw NotAvailable(); }
    }

    protected override ISession CreateNewSession(Guid sessionId)
    {
      throw NotAvailable();
    }

    protected override ISession LocateExistingSession(Guid sessionId, bool updateTime)
    {
      throw NotAvailable();
    }

    protected override void InternalDestroySession(Guid sessionId)
    {
      throw NotAvailable();
    }

    public override IList<Guid> GetAllSessions()
    {
      throw NotAvailable();
    }

    public override void ReleaseSession(ISession session)
    {
      throw NotAvailable();
    }

    public override void ExpireSessions()
    {
    }

    private static Exception NotAvailable()
    {
      return new NotSupportedException("The Olympia session manager is not available in this build; use SessionManager type=\"Memory\".");
    }
  }
}
