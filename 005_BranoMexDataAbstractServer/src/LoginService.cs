/*
 * Defines obsolete event-argument types for login and logout, and LoginStringParser, which reads a
 * user name, password and connection name from a semicolon-separated login string. Each value may
 * appear under several alias keys. Reads cache the first alias found, writes store the value under
 * the first alias, and GetValues returns all pairs, optionally with the credential aliases
 * removed.
 */
using System;
using System.Collections.Generic;

using BranoMex.DataAbstract;
using BranoMex.DataAbstract.MemoryStore;
using BranoMex.DataAbstract.BusinessRules;
using BranoMex.DataAbstract.Storage.Xml;
using BranoMex.SDK;
using BranoMex.DataAbstract.Data;
using BranoMex.DataAbstract.Storage;

namespace BranoMex.DataAbstract.Server
{
	[Obsolete]
	public class LoginEventArgs: EventArgs
	{
		private readonly BaseLoginService _loginService;
		private readonly string _username;
		private readonly string _password;
		private bool _loginSuccessful;
		private UserInfo _userInfo;

		/// <summary>
		/// LoginSuccessful starts as false and UserInfo as null; these two are the only settable
		/// members.
		/// </summary>
		public LoginEventArgs(BaseLoginService loginService, string username, string password)
		{
			_loginService = loginService;
			_username = username;
			_password = password;
			_loginSuccessful = false;
			_userInfo = null;
		}

		public BaseLoginService LoginService
		{
			get
			{
				return _loginService;
			}
		}

		public string UserID
		{
			get
			{
				return _username;
			}
		}

		public string Password
		{
			get
			{
				return _password;
			}
		}

		public bool LoginSuccessful
		{
			get
			{
				return _loginSuccessful;
			}
			set
			{
				_loginSuccessful = value;
			}
		}

		public UserInfo UserInfo
		{
			get
			{
				return _userInfo;
			}
			set
			{
				_userInfo = value;
			}
		}
	}

	[Obsolete]
	public class MultiDbLoginEventArgs: LoginEventArgs
	{
		private readonly string _connection;

		public MultiDbLoginEventArgs(BaseLoginService loginService, string username, string password, string connection)
			: base(loginService, username, password)
		{
			_connection = connection;
		}

		public string Connection
		{
			get
			{
				return _connection;
			}
		}
	}

	[Obsolete]
	public class LogoutEventArgs: EventArgs
	{
		private readonly BaseLoginService _loginService;
		private readonly Guid _sessionId;

		public LogoutEventArgs(BaseLoginService loginService, Guid sessionId)
		{
			_loginService = loginService;
			_sessionId = sessionId;
		}

		public BaseLoginService LoginService
		{
			get
			{
				return _loginService;
			}
		}

		public Guid SessionID
		{
			get
			{
				return _sessionId;
			}
		}
	}

	public class LoginStringParser: BranoMex.SDK.SemicolonSeparatedString
	{
		string _username;
		string _password;
		string _connectionName;

		/// <summary>
		/// The first read caches the value it finds. When no alias is present the field stays null,
		/// so later reads search again. The setter turns null into "" and writes it under the first
		/// alias, "User Id", and reads then return that cached value.
		/// </summary>
		public string Username
		{
			get
			{
				if (_username != null)
					return _username;
				_username = GetPropertyValue(KEYS_USERNAME);
				return _username;
			}
			set
			{
				_username = value ?? "";
				this[KEYS_USERNAME[0]] = _username;
			}
		}

		/// <summary>
		/// Uses the same caching as Username; the setter writes under "Password". Connection works
		/// the same way, writing under "Connection".
		/// </summary>
		public string Password
		{
			get
			{
				if (_password != null)
					return _password;
				_password = GetPropertyValue(KEYS_PASSWORD);
				return _password;
			}
			set
			{
				_password = value ?? "";
				this[KEYS_PASSWORD[0]] = _password;
			}
		}

		public string Connection
		{
			get
			{
				if (_connectionName != null)
					return _connectionName;
				_connectionName = GetPropertyValue(KEYS_CONNECTION);
				return _connectionName;
			}
			set
			{
				_connectionName = value ?? "";
				this[KEYS_CONNECTION[0]] = _connectionName;
			}
		}

		/// <summary>
		/// Aliases are tried in array order, and the first non-null value wins. Example: a string
		/// that holds both User and UserName yields the User value.
		/// </summary>
		private static readonly string[] KEYS_USERNAME = { "User Id", "User", "UserId", "UserName", "User Name" };
		private static readonly string[] KEYS_PASSWORD = { "Password", "Pwd" };
		private static readonly string[] KEYS_CONNECTION = { "Connection", "ConnectionName", "Connection Name" };

		private string GetPropertyValue(string[] keys)
		{
			foreach (var key in keys)
			{
				var value = this[key];
				if (value != null)
					return value;
			}
			return null;
		}

		private void RemoveProperties(System.Collections.Generic.IDictionary<string, string> values, string[] keys)
		{
			foreach (var key in keys)
				values.Remove(key);
		}

		public LoginStringParser(string loginString)
			: base(loginString)
		{
		}

		/// <summary>
		/// When excludeCredentials is true, every username and password alias is removed, while
		/// connection aliases stay. Removing a key that is absent does nothing.
		/// </summary>
		public System.Collections.Generic.IDictionary<string, string> GetValues(bool excludeCredentials)
		{
			var result = this.GetAllValues();
			if (excludeCredentials)
			{
				RemoveProperties(result, KEYS_USERNAME);
				RemoveProperties(result, KEYS_PASSWORD);
			}
			return result;
		}
	}

}
