using System;

namespace BranoMex.DataAbstract.Server
{
	/// <summary>
	/// Raised for an unrecognised SQL macro. Processed starts as true and Value starts as the
	/// upper-cased identifier, so a handler that does nothing leaves the name in upper case.
	/// </summary>
	public class UnknownSqlMacroIdentifierEventArgs : System.EventArgs
	{
		#region "Private member variables"

		private string ek;
		private bool em;
		private string en;

		#endregion

		#region Constructors

		public UnknownSqlMacroIdentifierEventArgs(string identifier)
		{
			this.ek = identifier;
			// Upper-casing uses the invariant culture, so the result does not depend on the server
			// locale. A null identifier gives a null Value.
			this.en = identifier?.ToUpperInvariant();
			this.em = true;
		}

		#endregion

		#region "Public properties"

		public string Identifier { get { return ek; } private set { ek = value; } }

		public bool Processed { get { return em; } set { em = value; } }

		public string Value { get { return en; } set { en = value; } }

		#endregion
	}
}
