using BranoMex.SDK.Types;

namespace BranoMex.SDK.Exceptions
{
	/// <summary>
	/// This exception is raised when attempting to call an methods on a disposed session.
	/// </summary>
	[Remotable]
	public class SessionDisposedException : ServerException
	{
		/// <summary>
		/// Default text for the parameterless constructor. That constructor chains through the
		/// message constructor, so FromServer is false unless the two-argument constructor gets
		/// true.
		/// </summary>
		const string MESSAGE = "This session has already been disposed.";
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the SessionDisposedException class.
		/// </summary>
		public SessionDisposedException()
			: this(MESSAGE)
		{ }

		/// <summary>
		/// Initializes a new instance of the SessionDisposedException class with a specified
		/// error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public SessionDisposedException(string message)
			: this(message, false)
		{ }

		/// <summary>
		/// Initializes a new instance of the SessionDisposedException class with a specified
		/// error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public SessionDisposedException(string message, bool fromServer)
			: base( message, fromServer )
		{ }
		#endregion
	}
}
