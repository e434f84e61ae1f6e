namespace BranoMex.SDK.Exceptions {
  using BranoMex.SDK;
  using BranoMex.SDK.Types;

  /// <summary>
  /// Thrown if a new session is requested but none are available.
  /// </summary>
  [Remotable]
  public class TooManySessionsException : ServerException {
    /// <summary>
    /// Default text for the parameterless constructor, which passes false directly rather than
    /// going through the single-message constructor; both paths end with the same base call and
    /// flag.
    /// </summary>
    const string MESSAGE = "Too many sessions. Please try again later.";

    /// <summary>
    /// Creates a new exception class 
    /// </summary>
    public TooManySessionsException()
      : this(TooManySessionsException.MESSAGE, false) {
    }

    /// <summary>
    /// Creates a new exception class with the message provided
    /// </summary>
    /// <param name="message"></param>
    public TooManySessionsException(string message)
      : this(message, false) {
    }

    /// <summary>
    /// Creates a new exception class taking a message and a flag indicating wether or not 
    /// the exception originated on the server.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="fromServer"></param>
    public TooManySessionsException(string message, bool fromServer)
      : base(message, fromServer) {
    }
  }
}
