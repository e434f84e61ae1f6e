namespace BranoMex.SDK.Server.ClassFactories
{
  /// <summary>
  /// What a singleton factory does while its one instance is in use.
  /// </summary>
  public enum SingletonBehavior
  {
    /// <summary>
    /// Creates another instance of the service implementation in addition to already existing one.
    /// </summary>
    Multiple,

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
