/*
 * Hands out a service instance per client ID and takes it back on release.
 */
using System;

namespace BranoMex.SDK.Server
{
  public interface IClassFactory
  {
    IROService AcquireInstance(Guid clientId);
    void ReleaseInstance(Guid clientId, IROService serviceInstance);
  }
}
