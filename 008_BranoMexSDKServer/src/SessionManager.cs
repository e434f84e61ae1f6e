using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Base of the session managers. A manager made with register = true becomes the server's
  /// (Engine.SessionManager), which the services use. Sessions past their timeout are expired
  /// by a timer unless the manager says it needs none (NeedsSessionTimeoutTimer).
  /// </summary>
  [ToolboxBitmap(typeof(SessionManager), "Glyphs.SessionManager.bmp")]
  public abstract class SessionManager : Component, ISessionManager
  {
    private const int DEFAULT_TIMEOUT = 600;
    private const int EXPIRE_INTERVAL = 10000;
    private readonly object fSyncRoot = new object();
    private Timer fTimer;
    private int fTimeout = DEFAULT_TIMEOUT;

    protected SessionManager()
      : this(true, true)
    {
    }

    protected SessionManager(bool register, bool startTimeoutTimer)
    {
      if (register)
        Engine.SessionManager = this;
      if (startTimeoutTimer && NeedsSessionTimeoutTimer)
        fTimer = new Timer(ExpireSessionsCallback, null, EXPIRE_INTERVAL, EXPIRE_INTERVAL);
    }

    /// <summary>
    /// The session manager the server uses (Engine.SessionManager).
    /// </summary>
    public static SessionManager GlobalSessionManager
    {
      get { return Engine.SessionManager as SessionManager; }
    }

    #region Properties

    /// <summary>Idle seconds after which a session expires.</summary>
    [Category("SessionManager")]
    [DefaultValue(DEFAULT_TIMEOUT)]
    public virtual int Timeout
    {
      get { return fTimeout; }
      set { fTimeout = value; }
    }

    protected virtual bool NeedsSessionTimeoutTimer
    {
      get { return true; }
    }

    public abstract bool IsOutOfProcess { get; }

    protected abstract int SessionCount { get; }

    #endregion

    #region Events

    public event SessionEventHandler OnSessionCreated;
    public event SessionEventHandler OnSessionExpired;

    protected void TriggerOnSessionCreated(ISession session)
    {
      TriggerOnSessionCreated(new SessionEventArgs(session));
    }

    protected void TriggerOnSessionCreated(SessionEventArgs e)
    {
      var handler = OnSessionCreated;
      if (handler != null)
        handler(this, e);
    }

    protected void TriggerOnSessionExpired(SessionEventArgs e)
    {
      var handler = OnSessionExpired;
      if (handler != null)
        handler(this, e);
    }

    #endregion

    #region What each manager keeps its own way

    protected abstract ISession CreateNewSession(Guid sessionId);
    /// <summary>The older managers (MasterServerSessionManager) find a session by its id alone.</summary>
    protected virtual ISession LocateExistingSession(Guid sessionId, bool updateTime)
    {
      return LocateExistingSession(sessionId);
    }

    protected virtual ISession LocateExistingSession(Guid sessionId)
    {
      return null;
    }

    /// <summary>A manager that overrides DestroySession needs none.</summary>
    protected virtual void InternalDestroySession(Guid sessionId)
    {
    }

    /// <summary>Empty for a manager whose store can't list its sessions.</summary>
    public virtual IList<Guid> GetAllSessions()
    {
      return new Guid[0];
    }
    public abstract void ReleaseSession(ISession session);
    public abstract void ExpireSessions();

    #endregion

    /// <summary>
    /// The session of this id, made when there is none yet.
    /// </summary>
    public ISession GetSession(Guid sessionId)
    {
      lock (fSyncRoot)
      {
        return GetExistingSession(sessionId, true) ?? CreateNewSession(sessionId);
      }
    }

    /// <summary>
    /// The session of this id, or null when there is none or it has expired.
    /// </summary>
    public ISession GetExistingSession(Guid sessionId, bool updateTime)
    {
      var session = LocateExistingSession(sessionId, false);
      if (session == null)
        return null;
      if (session.Expired)
      {
        TriggerOnSessionExpired(new SessionEventArgs(session));
        DestroySession(session);
        return null;
      }
      if (updateTime)
        session.Touch();
      return session;
    }

    /// <summary>
    /// Ends the session; the events still queued for its client go with it.
    /// </summary>
    public virtual void DestroySession(Guid sessionId)
    {
      InternalDestroySession(sessionId);
      var queueManager = Engine.MessageQueueManager;
      if (queueManager != null)
        queueManager.DestroyMessageQueue(sessionId);
    }

    public void DestroySession(ISession session)
    {
      DestroySession(session.SessionID);
      session.Dispose();
    }

    private void ExpireSessionsCallback(object state)
    {
      try
      {
        ExpireSessions();
      }
      catch (Exception)
      {
        // The next tick tries again.
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && fTimer != null)
      {
        fTimer.Dispose();
        fTimer = null;
      }
      if (disposing && Engine.SessionManager == this)
        Engine.SessionManager = null;
      base.Dispose(disposing);
    }
  }
}
