/*
 * Single-database login service that hands the credential check to ExecuteLogin subscribers. Login
 * packs the username and password into LoginEventArgs, raises the event directly, and returns the
 * success flag and user info that handlers wrote into those args. LoginEx parses one login string
 * into a username and password and calls Login.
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
	[ServiceAttribute(Name="SimpleLoginService", InvokerClass=typeof(SimpleLoginService_Invoker))]
	[BranoMex.SDK.Server.ClassFactories.StandardClassFactoryAttribute()]
	[Obsolete()]
	public class SimpleLoginService : BranoMex.DataAbstract.Server.BaseLoginService, ISimpleLoginService {
		
		public SimpleLoginService() : 
				this(null, null) {
		}
		
		public SimpleLoginService(BranoMex.SDK.Server.ISessionManager sessionManager) : 
				this(sessionManager, null) {
		}
		
		private System.ComponentModel.Container components = null;
		
		public SimpleLoginService(BranoMex.SDK.Server.ISessionManager sessionManager, BranoMex.SDK.Server.IEventSinkManager eventManager) : 
				base(sessionManager, eventManager) {
			this.InitializeComponent();
		}
		
		private void InitializeComponent() {
		}
		
		public event EventHandler<LoginEventArgs> ExecuteLogin;
		
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if ((components != null)) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		public virtual bool Login(string username, string password, out BranoMex.DataAbstract.Server.UserInfo userInfo) {
			// userInfo is set before the early return because an out parameter must be assigned on
			// every path; with no subscriber, the login fails and userInfo stays null.
			userInfo = null;
			if ((this.ExecuteLogin == null)) {
				return false;
			}
			LoginEventArgs tmp = new LoginEventArgs(this, username, password);
			// If several handlers subscribe, each runs in turn on the same args object, so the
			// values left by the last writer decide the result.
			this.ExecuteLogin(this, tmp);
			userInfo = tmp.UserInfo;
			return tmp.LoginSuccessful;
		}
		
		public override bool LoginEx(string loginString) {
			LoginStringParser parser = new LoginStringParser(loginString);
			UserInfo userInfo;
			// Only the success flag reaches the caller; the user info is dropped.
			return this.Login(parser.Username, parser.Password, out userInfo);
		}
	}
}
