/*
 * Declares a service named SimpleDataAbstractService that takes all of its behaviour from
 * DataAbstractService. The ServiceAttribute links it to its invoker and activator classes, and the
 * three constructors only forward the session and event sink managers to the base.
 */
namespace BranoMex.DataAbstract.Server {
	using System;
	using System.Diagnostics.CodeAnalysis;
	
	using System.Data.Common;
	using BranoMex.Data;
	using BranoMex;
	using BranoMex.SDK;
	
	using BranoMex.SDK.Server; // add a reference if this namespace is not available.
	
	
	[AbstractAttribute()]
	[ServiceAttribute(Name="SimpleDataAbstractService", InvokerClass=typeof(SimpleDataAbstractService_Invoker), ActivatorClass=typeof(SimpleDataAbstractService_Activator))]
	[BranoMex.SDK.Server.ClassFactories.StandardClassFactoryAttribute()]
	[Obsolete()]
	public class SimpleDataAbstractService : BranoMex.DataAbstract.Server.DataAbstractService, ISimpleDataAbstractService {
		
		/// <summary>
		/// Passes null for both managers; the one-argument form passes null only for the event sink
		/// manager.
		/// </summary>
		public SimpleDataAbstractService() : 
				this(null, null) {
		}
		
		public SimpleDataAbstractService(BranoMex.SDK.Server.ISessionManager sessionManager) : 
				this(sessionManager, null) {
		}
		
		public SimpleDataAbstractService(BranoMex.SDK.Server.ISessionManager sessionManager, BranoMex.SDK.Server.IEventSinkManager eventManager) : 
				base(sessionManager, eventManager) {
		}
	}
}
