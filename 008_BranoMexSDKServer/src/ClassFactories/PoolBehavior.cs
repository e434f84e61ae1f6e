namespace BranoMex.SDK.Server.ClassFactories
{
  /// <summary>
  /// What a pooled factory does when all of its instances are in use.
  /// </summary>
  public enum PoolBehavior
  {
    /// <summary>
    /// Creates another instance of the service implementation in addition to already existing one(s).
    /// </summary>
    CreateAdditional,

    /// <summary>
    /// Waits until signal from another thread releasing it's lease of a service instance.
    /// </summary>
    Wait,

    /// <summary>
    /// Throws an exception stating that no additional instance could be created.
    /// </summary>
    Fail
  }
}
