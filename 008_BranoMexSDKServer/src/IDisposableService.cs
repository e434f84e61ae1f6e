namespace BranoMex.SDK.Server
{
  /// <summary>
  /// An interface for services, that need to decide when they can be disposed.
  /// </summary>
  public interface IDisposableService
  {
    /// <summary>
    /// The service decides whether it may be disposed at this moment.
    /// </summary>
    bool CanBeDisposed { get; }
  }
}
