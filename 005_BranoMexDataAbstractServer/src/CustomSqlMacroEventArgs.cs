/*
 * Event data for one macro identifier, with a result Value and a Processed flag that handlers may
 * change.
 */
using System;

namespace BranoMex.DataAbstract.Server
{
    public class CustomSqlMacroEventArgs : EventArgs
    {
        private readonly string fIdentifier;
        private bool fProcessed;
        private string fValue;

        public CustomSqlMacroEventArgs(string identifier)
        {
            this.fIdentifier = identifier;
            // Value starts as the identifier upper-cased with the invariant culture, e.g. "now"
            // gives "NOW"; a null identifier gives a null Value.
            this.fValue = identifier?.ToUpperInvariant();
            // Processed starts true.
            this.fProcessed = true;
        }

        public string Identifier
        {
            get { return this.fIdentifier; }
        }

        public bool Processed
        {
            get { return this.fProcessed; }
            set { this.fProcessed = value; }
        }

        public string Value
        {
            get { return this.fValue; }
            set { this.fValue = value; }
        }
    }
}
