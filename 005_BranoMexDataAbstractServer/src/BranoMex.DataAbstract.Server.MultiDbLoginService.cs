/*
 * Login service that hands the credential check to event subscribers. Login packs the username,
 * password and connection name into a MultiDbLoginEventArgs, raises ExecuteLogin through
 * OnExecuteLogin, and reads the outcome and user info back from that same args object. LoginEx
 * splits one login string with LoginStringParser and passes its parts to Login, so an override of
 * Login also changes LoginEx. Logout raises ExecuteLogout with the current SessionID.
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
	[ServiceAttribute(Name="MultiDbLoginService", InvokerClass=typeof(MultiDbLoginService_Invoker))]
	[BranoMex.SDK.Server.ClassFactories.StandardClassFactoryAttribute()]
	[Obsolete()]
	public class MultiDbLoginService : BranoMex.DataAbstract.Server.BaseLoginService, IMultiDbLoginService {
		
		/// <summary>
		/// Both shorter constructors chain to the three-argument one and pass null for any manager
		/// that is not given.
		/// </summary>
		public MultiDbLoginService() : 
				this(null, null) {
		}
		
		public MultiDbLoginService(BranoMex.SDK.Server.ISessionManager sessionManager) : 
				this(sessionManager, null) {
		}
		
		private System.ComponentModel.Container components = null;
		
		public MultiDbLoginService(BranoMex.SDK.Server.ISessionManager sessionManager, BranoMex.SDK.Server.IEventSinkManager eventManager) : 
				base(sessionManager, eventManager) {
			this.InitializeComponent();
		}
		
		private void InitializeComponent() {
		}
		
		public event System.EventHandler<MultiDbLoginEventArgs> ExecuteLogin;
		
		public event System.EventHandler<LogoutEventArgs> ExecuteLogout;
		
		protected virtual void OnExecuteLogin(MultiDbLoginEventArgs e) {
			if ((this.ExecuteLogin != null)) {
				this.ExecuteLogin(this, e);
			}
		}
		
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if ((components != null)) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		public virtual bool Login(string username, string password, string connectionName, out BranoMex.DataAbstract.Server.UserInfo userInfo) {
			MultiDbLoginEventArgs loginArgs = new MultiDbLoginEventArgs(this, username, password, connectionName);
			// Handlers report back by setting UserInfo and LoginSuccessful on loginArgs; with no
			// subscriber, both values are whatever the args object holds after construction.
			this.OnExecuteLogin(loginArgs);
			userInfo = loginArgs.UserInfo;
			return loginArgs.LoginSuccessful;
		}
		
		public override bool LoginEx(string loginString) {
			LoginStringParser parser = new LoginStringParser(loginString);
			Server.UserInfo ui;
			// The user info is discarded, so only the success flag reaches the caller.
			return this.Login(parser.Username, parser.Password, parser.Connection, out ui);
		}
		
		public override void Logout() {
			if ((this.ExecuteLogout != null)) {
				this.ExecuteLogout(this, new LogoutEventArgs(this, this.SessionID));
			}
		}
	}
}
