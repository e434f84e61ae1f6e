/*
 * Event targets given as an explicit list of recipient client IDs.
 */
using System;

namespace BranoMex.SDK.Server {
  public interface IRecipientListEventTargets : IEventTargets {
    Guid[] Recipients { get; }
  }
}
