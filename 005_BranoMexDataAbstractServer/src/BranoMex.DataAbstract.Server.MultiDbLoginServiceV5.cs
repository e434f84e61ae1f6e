/*
 * Extends the multi-database login service with two queries over
 * Engine.ConnectionManager.ConnectionDefinitions: the names of all defined connections, and the
 * name of the default one. Login and logout behaviour is inherited unchanged.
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
	[ServiceAttribute(Name="MultiDbLoginServiceV5", InvokerClass=typeof(MultiDbLoginServiceV5_Invoker))]
	[BranoMex.SDK.Server.ClassFactories.StandardClassFactoryAttribute()]
	[Obsolete()]
	public class MultiDbLoginServiceV5 : BranoMex.DataAbstract.Server.MultiDbLoginService, IMultiDbLoginServiceV5 {
		
		/// <summary>
		/// Passes null for both managers; the one-argument form passes null only for the event sink
		/// manager.
		/// </summary>
		public MultiDbLoginServiceV5() : 
				this(null, null) {
		}
		
		public MultiDbLoginServiceV5(BranoMex.SDK.Server.ISessionManager sessionManager) : 
				this(sessionManager, null) {
		}
		
		private System.ComponentModel.Container components = null;
		
		public MultiDbLoginServiceV5(BranoMex.SDK.Server.ISessionManager sessionManager, BranoMex.SDK.Server.IEventSinkManager eventManager) : 
				base(sessionManager, eventManager) {
			this.InitializeComponent();
		}
		
		private void InitializeComponent() {
		}
		
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if ((components != null)) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		public virtual string[] GetConnectionNames() {
			// Maps each definition to its Name in the collection's enumeration order; an empty
			// collection yields an empty array rather than null.
			return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(Engine.ConnectionManager.ConnectionDefinitions, d => d.Name));
		}
		
		public virtual string GetDefaultConnectionName() {
			ConnectionDefinitionCollection definitions = Engine.ConnectionManager.ConnectionDefinitions;
			// When no default item is set, the method returns String.Empty rather than null, so
			// callers test for an empty name.
			if ((definitions.DefaultItem != null)) {
				return ((ConnectionDefinition)definitions.DefaultItem).Name;
			}
			else {
				return String.Empty;
			}
		}
	}
}
