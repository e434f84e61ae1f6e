/*
 * Per-client session holding named values through its indexer, creation and last-access times, a
 * timeout and expiry flag, and roles; Touch refreshes access, and the session is disposable.
 */
using System;
using System.Collections.ObjectModel;

namespace BranoMex.SDK.Server {
  public interface ISession : IDisposable
  {
    object this[string name] { get; set; }

    ReadOnlyCollection<string> Names { get; }
    int Count { get; }
    DateTime Created { get; }
    DateTime LastAccessed { get; }
    int Timeout { get; set; }
    bool Expired { get; }
    bool Disposed { get; }
    Guid SessionID { get; }

    string[] Roles { get; set; }

    void Remove(string name);
    void Touch();
  }
}
