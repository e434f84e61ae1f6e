namespace BranoMex.SDK.Exceptions {
  using BranoMex.SDK;
  using BranoMex.SDK.Types;

  /// <summary>
  /// Thrown if the client session beloning to a message does not have all required roles to perform an operation.
  /// </summary>
  [Remotable]
  public class SessionDoesNotHaveRequiredRolesException : ServerException {
    /// <summary>
    /// Used by the parameterless constructor; every constructor chain ends in the server base with
    /// fromServer false unless a caller passes true, so this text only appears when no message is
    /// supplied.
    /// </summary>
    const string MESSAGE = "Session does not have all the required roles for this action.";

    /// <summary>
    /// Creates a new exception class
    /// </summary>
    public SessionDoesNotHaveRequiredRolesException()
      : this (SessionDoesNotHaveRequiredRolesException.MESSAGE) {
    }

    /// <summary>
    /// Creates a new exception class isting a message
    /// </summary>
    /// <param name="message"></param>
    public SessionDoesNotHaveRequiredRolesException(string message)
      : this(message, false) {
    }

    /// <summary>
    /// Creates a new exception class taking a message and a flag indicating wether or not 
    /// the exception originated on the server.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="fromServer"></param>
    public SessionDoesNotHaveRequiredRolesException(string message, bool fromServer)
      : base(message, fromServer) {
    }
  }
}
