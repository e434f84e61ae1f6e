/*
 * Lets a service be activated for a client, with optional roles, and deactivated again.
 */
using System;

namespace BranoMex.SDK.Server
{
  public interface IActivatableService
  {
    bool IsActive { get; }

    void Activate(Guid clientId, bool enforceSessionCheck, string[] roles = null);
    void Deactivate(Guid clientId);
  }
}
