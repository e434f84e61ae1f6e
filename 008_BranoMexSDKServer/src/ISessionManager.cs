/*
 * Hands out sessions by ID, optionally only existing ones with an access-time update, lists IDs,
 * and releases or destroys sessions.
 */
using System;
using System.Collections.Generic;

namespace BranoMex.SDK.Server {
  public interface ISessionManager
  {
    bool IsOutOfProcess { get; }
    ISession GetSession(Guid sessionId);
    ISession GetExistingSession(Guid sessionId, bool updateTime);
    IList<Guid> GetAllSessions();
    void ReleaseSession(ISession session);
    void DestroySession(Guid sessionId);
  }
}
