/*
 * Event data for a direct SQL request: the connection, the SQL text, and arrays of parameter names
 * and values, all replaceable. It also carries an Allowed verdict that handlers can set.
 */
using System;

namespace BranoMex.DataAbstract.Server
{
    public class ValidateDirectSQLAccessEventArgs : EventArgs
    {
        private IAbstractConnection fConnection;
        private string fSQL;
        private string[] fParameterNames;
        private object[] fParameterValues;
        private bool fAllowed;

        public ValidateDirectSQLAccessEventArgs(IAbstractConnection connection, string sql, string[] parameterNames, object[] parameterValues)
        {
            this.fConnection = connection;
            this.fSQL = sql;
            // The arrays are stored as given, not copied, so the caller and the handlers share any
            // changes to them.
            this.fParameterNames = parameterNames;
            this.fParameterValues = parameterValues;
            // Allowed starts true and stays true unless a handler sets it to false.
            this.fAllowed = true;
        }

        public IAbstractConnection Connection
        {
            get { return this.fConnection; }
            set { this.fConnection = value; }
        }

        public string SQL
        {
            get { return this.fSQL; }
            set { this.fSQL = value; }
        }

        public string[] ParameterNames
        {
            get { return this.fParameterNames; }
            set { this.fParameterNames = value; }
        }

        public object[] ParameterValues
        {
            get { return this.fParameterValues; }
            set { this.fParameterValues = value; }
        }

        public bool Allowed
        {
            get { return this.fAllowed; }
            set { this.fAllowed = value; }
        }
    }
}
