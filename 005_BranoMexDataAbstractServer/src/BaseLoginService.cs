/*
 * Defines a login service base whose constructors all chain to the Service base with optional
 * session and event managers; LoginEx throws until a subclass overrides it, and Logout does
 * nothing.
 */
namespace BranoMex.DataAbstract.Server
{
	using System;
	using BranoMex.SDK;
	using BranoMex.SDK.Server;
	using BranoMex.SDK.Server.ClassFactories;

	[StandardClassFactory]
	[Service( Name = "BaseLoginService", InvokerClass = typeof( BaseLoginService_Invoker ) )]
	[Abstract]
	public class BaseLoginService : Service, IBaseLoginService
	{
		/// <summary>
		/// Passes null for both the session manager and the event manager.
		/// </summary>
		public BaseLoginService() : this( null, null ) { }
		public BaseLoginService( ISessionManager sessionManager ) : this( sessionManager, null ) { }
		public BaseLoginService( ISessionManager sessionManager, IEventSinkManager eventManager )
			: base( sessionManager, eventManager ) { }

		#region IBaseLoginService Members

		public virtual bool LoginEx( string loginString )
		{
			// Every call ends here unless a subclass overrides LoginEx.
			throw new NotImplementedException( "LoginEx(String) is not implemented in your Login Service." );
		}

		public virtual void Logout()
		{
		}

		#endregion
	}
}
