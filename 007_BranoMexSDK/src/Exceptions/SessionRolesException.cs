using BranoMex.SDK.Types;

namespace BranoMex.SDK.Exceptions
{
	/// <summary>
	/// This exception is raised when the roles supplied by the client are not valid.
	/// </summary>
	[Remotable]
	public class SessionRolesException : ServerException
	{
		/// <summary>
		/// Default text when no message is given. Only the two-argument constructor can set the
		/// server flag; the other two always pass false.
		/// </summary>
		const string MESSAGE = "Session does not have required roles";
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the SessionRolesException class.
		/// </summary>
		public SessionRolesException()
			: this(MESSAGE)
		{ }

		/// <summary>
		/// Initializes a new instance of the SessionRolesException class with a specified
		/// error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public SessionRolesException(string message)
			: this(message, false)
		{ }

		/// <summary>
		/// Initializes a new instance of the SessionRolesException class with a specified
		/// error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public SessionRolesException(string message, bool fromServer)
			: base( message, fromServer )
		{ }
		#endregion
	}
}
