// Stand-in for the Olympia and master session servers (see Program.cs): their session store.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SessionServer
{
  public class StoredSession
  {
    public string SessionId;
    public string ApplicationId;
    public byte[] Data;
    public DateTime Created;
    public DateTime LastAccessed;
  }

  /// <summary>The sessions by id; one not touched for Timeout seconds is gone.</summary>
  public static class SessionStore
  {
    private static readonly Dictionary<string, StoredSession> fSessions = new Dictionary<string, StoredSession>(StringComparer.OrdinalIgnoreCase);

    public static int Timeout = 600;

    private static void Expire()
    {
      var limit = DateTime.UtcNow.AddSeconds(-Timeout);
      foreach (var id in fSessions.Where(p => p.Value.LastAccessed < limit).Select(p => p.Key).ToList())
        fSessions.Remove(id);
    }

    public static bool Create(string sessionId, string applicationId, byte[] data)
    {
      lock (fSessions)
      {
        Expire();
        if (fSessions.ContainsKey(sessionId))
          return false;
        var now = DateTime.UtcNow;
        fSessions.Add(sessionId, new StoredSession { SessionId = sessionId, ApplicationId = applicationId, Data = data, Created = now, LastAccessed = now });
        return true;
      }
    }

    public static StoredSession Read(string sessionId)
    {
      lock (fSessions)
      {
        Expire();
        StoredSession session;
        return fSessions.TryGetValue(sessionId, out session) ? session : null;
      }
    }

    public static void Touch(string sessionId)
    {
      lock (fSessions)
      {
        var session = Read(sessionId);
        if (session != null)
          session.LastAccessed = DateTime.UtcNow;
      }
    }

    public static void Update(string sessionId, byte[] data)
    {
      lock (fSessions)
      {
        var session = Read(sessionId);
        if (session != null)
        {
          session.Data = data;
          session.LastAccessed = DateTime.UtcNow;
        }
      }
    }

    public static bool Delete(string sessionId)
    {
      lock (fSessions)
        return fSessions.Remove(sessionId);
    }

    public static List<StoredSession> All(string applicationId)
    {
      lock (fSessions)
      {
        Expire();
        return fSessions.Values.Where(s => applicationId == null || String.Equals(s.ApplicationId, applicationId, StringComparison.OrdinalIgnoreCase)).ToList();
      }
    }
  }

  /// <summary>The events waiting for each session, oldest first, under ids of their own.</summary>
  public static class MessageStore
  {
    private static readonly Dictionary<string, List<KeyValuePair<Guid, byte[]>>> fMessages = new Dictionary<string, List<KeyValuePair<Guid, byte[]>>>(StringComparer.OrdinalIgnoreCase);

    public static void Store(Guid[] destinations, byte[] data)
    {
      lock (fMessages)
        foreach (var destination in destinations)
        {
          List<KeyValuePair<Guid, byte[]>> list;
          var key = destination.ToString("B");
          if (!fMessages.TryGetValue(key, out list))
            fMessages.Add(key, list = new List<KeyValuePair<Guid, byte[]>>());
          list.Add(new KeyValuePair<Guid, byte[]>(Guid.NewGuid(), data));
        }
    }

    public static List<KeyValuePair<Guid, byte[]>> Read(string sessionId)
    {
      lock (fMessages)
      {
        List<KeyValuePair<Guid, byte[]>> list;
        return fMessages.TryGetValue(sessionId, out list) ? new List<KeyValuePair<Guid, byte[]>>(list) : new List<KeyValuePair<Guid, byte[]>>();
      }
    }

    public static void Remove(string sessionId, Guid[] eventIds)
    {
      lock (fMessages)
      {
        List<KeyValuePair<Guid, byte[]>> list;
        if (fMessages.TryGetValue(sessionId, out list))
          list.RemoveAll(m => eventIds.Contains(m.Key));
      }
    }
  }
}
