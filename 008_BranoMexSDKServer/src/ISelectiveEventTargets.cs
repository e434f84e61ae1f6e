/*
 * Event targets decided per client by a check on its ID.
 */
using System;

namespace BranoMex.SDK.Server {
  public interface ISelectiveEventTargets : IEventTargets {
    bool IsValidRecipient(Guid clientId);
  }
}
