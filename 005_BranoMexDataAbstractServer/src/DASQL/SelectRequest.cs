/*
 * Bundles a select action with its source query and parameters; ResultTable is read from the
 * action and is null when no action is set.
 */
using System;
using System.Data;

namespace BranoMex.DataAbstract.Server.DASQL
{
    public class SelectRequest
    {
        public SelectAction Action { get; set; }

        public QueryExpression Source { get; set; }

        public DataTable ResultTable => Action?.ResultTable;

        public DataParameter[] Parameters { get; set; }
    }
}
