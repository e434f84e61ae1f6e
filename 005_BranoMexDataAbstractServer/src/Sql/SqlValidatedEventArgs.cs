/*
 * Event data for SqlValidated; DASqlProcessor adds one entry to TableNames per table reference and
 * leaves TableFields empty.
 */
using System;
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.Sql
{
    public class SqlValidatedEventArgs : EventArgs
    {
        public List<string> TableNames { get { return this.fTableNames; } }
        public List<string> TableFields { get { return this.fTableFields; } }
        
        List<string> fTableFields = new List<string>();
        List<string> fTableNames = new List<string>();
    }
}
