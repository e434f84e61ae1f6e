namespace BranoMex.SDK.Exceptions {
  using BranoMex.SDK;
  using BranoMex.SDK.Types;

  /// <summary>
  /// Thrown if a new object is requested but none is available in the pool 
  /// </summary>
  [Remotable]
  public class NoFreeObjectsInPoolException : ServerException {
    /// <summary>
    /// Placeholder {0} takes the service name and {1} the pool size, although the constructor lists
    /// poolSize first; for example size 5 and service "Orders" gives "no free objects in the pool
    /// for Orders, all 5 instances are in use." Swapping the placeholders would swap the two values
    /// in the text.
    /// </summary>
    const string MESSAGE = "There are no free objects in the pool for {0}, " +
                           "all {1} instances are in use. Please try again later.";

    /// <summary>
    /// Creates a new exception class
    /// </summary>
    public NoFreeObjectsInPoolException(int poolSize, string serviceName)
      : this (string.Format(NoFreeObjectsInPoolException.MESSAGE, serviceName, poolSize)) {
    }

    /// <summary>
    /// Creates a new exception class listing a message
    /// </summary>
    /// <param name="message"></param>
    public NoFreeObjectsInPoolException(string message)
      : this(message, false) {
    }

    /// <summary>
    /// Creates a new exception class taking a message and a flag indicating wether or not 
    /// the exception originated on the server.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="fromServer"></param>
    public NoFreeObjectsInPoolException(string message, bool fromServer)
      : base(message, fromServer) {
    }
  }
}
