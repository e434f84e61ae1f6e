/*
 * Carries two string lists, table names and table fields, to handlers of a validation event raised
 * with a DASqlProcessor sender.
 */
using System;
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.Sql
{
    public delegate void OnSqlValidateEventHandler(DASqlProcessor aSender, OnSqlValidateEventArgs e);
    public class OnSqlValidateEventArgs : EventArgs
    {
        /// <summary>
        /// Both lists start empty and have only getters, so handlers can change their contents but
        /// cannot replace them or find them null.
        /// </summary>
        private List<string> fTableFields = new List<string>();
        private List<string> fTableNames = new List<string>();
        public OnSqlValidateEventArgs()
            : base()
        {
        }
        public List<string> TableNames
        {
            get { return this.fTableNames; }
        }
        public List<string> TableFields
        {
            get { return this.fTableFields; }
        }
    }
}
