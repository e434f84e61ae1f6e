using BranoMex.SDK.Types;

namespace BranoMex.SDK.Exceptions
{
	/// <summary>
	/// This exception is raised when the session pool on the server has been exhuasted.
	/// </summary>
	[Remotable]
	public class SessionLimitException : ServerException
	{
		/// <summary>
		/// Default text when no message is given. As with the other session errors, the server flag
		/// is false unless the two-argument constructor is called with true.
		/// </summary>
		const string MESSAGE = "Session pool exhausted";
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the SessionLimitException class.
		/// </summary>
		public SessionLimitException()
			: this(MESSAGE, false)
		{ }

		/// <summary>
		/// Initializes a new instance of the SessionLimitException class with a specified
		/// error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public SessionLimitException(string message)
			: this(message, false)
		{ }

		/// <summary>
		/// Initializes a new instance of the SessionLimitException class with a specified
		/// error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public SessionLimitException(string message, bool fromServer)
			: base( message, fromServer )
		{ }
		#endregion
	}
}
