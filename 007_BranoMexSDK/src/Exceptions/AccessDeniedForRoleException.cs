/*
 * Two role-restriction server exceptions with the same shape. Each has its own default message,
 * and every constructor chains to ServerException(message, fromServer). The flag is false unless
 * it is passed explicitly.
 */
using BranoMex.SDK.Types;

namespace BranoMex.SDK.Exceptions
{
	[Remotable]
	public class AccessDeniedForRoleException : ServerException
	{
		const string MESSAGE = "Access to this service is restricted.";

		public AccessDeniedForRoleException()
			: this( MESSAGE )
		{ }

		public AccessDeniedForRoleException( string message )
			: this( message, false )
		{ }

		/// <summary>
		/// Passing true makes ServerException.ToString append any original class name and server
		/// stack trace.
		/// </summary>
		public AccessDeniedForRoleException( string message, bool fromServer )
			: base( message, fromServer )
		{ }
	}

	[Remotable]
	public class AccessRequiresRoleException : ServerException
	{
		const string MESSAGE = "Access to this service is restricted.";

		public AccessRequiresRoleException()
			: this( MESSAGE )
		{ }

		public AccessRequiresRoleException( string message )
			: this( message, false )
		{ }

		public AccessRequiresRoleException( string message, bool fromServer )
			: base( message, fromServer )
		{ }
	}
}
