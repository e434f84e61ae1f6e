/*
 * Event data for a macro identifier the SQL layer does not recognise. Processed starts true and
 * Value starts as the identifier upper-cased invariantly, so myMacro yields MYMACRO and null stays
 * null; handlers may change both, while Identifier stays fixed.
 */
using System;

namespace BranoMex.DataAbstract.Server
{
	public class UnknownSqlMacroIdentifierEventArgs : System.EventArgs
	{
		#region "Private member variables"

		private string fIdentifier;
		private bool fProcessed;
		private string fValue;

		#endregion

		#region Constructors

		public UnknownSqlMacroIdentifierEventArgs(string identifier)
		{
			this.fIdentifier = identifier;
			this.fValue = identifier?.ToUpperInvariant();
			this.fProcessed = true;
		}

		#endregion

		#region "Public properties"

		public string Identifier { get { return fIdentifier; } private set { fIdentifier = value; } }

		public bool Processed { get { return fProcessed; } set { fProcessed = value; } }

		public string Value { get { return fValue; } set { fValue = value; } }

		#endregion
	}
}
