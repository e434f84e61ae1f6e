using BranoMex.SDK.Exceptions;

namespace BranoMex.SDK.Exceptions
{
	/// <summary>
	/// This exception is raised when attempting to call an unitialized or invalid method on a service.
	/// </summary>
	[Remotable]
	public class ServiceUnknownMethodException : ServerSetupException
	{
		/// <summary>
		/// Used by the parameterless constructor. The type derives from ServerSetupException, so
		/// handlers for setup failures catch it too, and by default it is not marked as coming from
		/// the server.
		/// </summary>
		const string DEFAULT_MESSAGE = "Unknown service method";
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the ServiceUnknownMethodException class.
		/// </summary>
		public ServiceUnknownMethodException()
			: this(DEFAULT_MESSAGE)
		{ }

		/// <summary>
		/// Initializes a new instance of the ServiceUnknownMethodException class with a specified
		/// error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public ServiceUnknownMethodException(string message)
			: this( message, false )
		{ }

		/// <summary>
		/// Initializes a new instance of the ServiceUnknownMethodException class with a specified
		/// error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public ServiceUnknownMethodException(string message, bool fromServer)
			: base(message, fromServer)
		{ }
		#endregion
	}
}
