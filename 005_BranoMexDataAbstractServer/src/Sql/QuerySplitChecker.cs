using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.Sql
{
    /// <summary>
    /// Visits the table references of a query and reports whether any of them needs its own
    /// DASqlAction.
    /// </summary>
    sealed class QuerySplitChecker : QueryExpressionVisitor
    {
        bool fNewActionRequired;
        bool fIsFirst;
        readonly IAbstractConnection fConnection;

        protected override void VisitTableNameReference(TableNameReference tableName)
        {
            // After the flag is set, later tables are not checked.
            if (fNewActionRequired)
                return;
            fNewActionRequired = IsNewActionRequired(tableName.SchemaTable, fConnection);
            // The first table needing an action does not count, as it is served by the root
            // action; only a later one sets the flag.
            if (fNewActionRequired && fIsFirst)
            {
                fNewActionRequired = false;
                fIsFirst = false;
            }
        }

        public QuerySplitChecker(IAbstractConnection connection)
        {
            fNewActionRequired = false;
            fIsFirst = true;
            fConnection = connection;
        }

        /// <summary>
        /// Return true if for queri <paramref name="query"/> new DASqlAction will be required.
        /// </summary>
        /// <param name="query">Select statement</param>
        /// <returns>True if new action required, false otherwise.</returns>
        public bool IsNewActionRequired(QueryExpression query)
        {
            // Keeps its state between calls, so use one instance per query.
            Visit(query);
            return fNewActionRequired;
        }

        /// <summary>
        /// Return true if for schema <paramref name="tableSchema"/> and <paramref name="connection"/> new action 
        /// will be required in query. 
        /// </summary>
        /// <param name="tableSchema">Schema of table to be checked.</param>
        /// <param name="connection">Connection.</param>
        /// <returns>True if new action will be required, false otherwise.</returns>
        public static bool IsNewActionRequired(SchemaDataTable tableSchema, IAbstractConnection connection)
        {
            // Throws for a table with no statements.
            if(tableSchema.Statements.Count == 0)
                throw new DAException("No SQL statements are defined for Schema table {0}", tableSchema.Name);
            SchemaSQLStatement sqlStatement;
            if (connection != null)
            {
                sqlStatement = ServiceSchema.FindSQLStatement(connection, tableSchema);
                if (sqlStatement == null)
                    throw new DAException("SQL statement not found for table {0} and connection {1}", tableSchema.Name,
                                          connection.Name);
            }
            else 
            {
                sqlStatement = tableSchema.Statements[0];
            }
            // Only a plain table statement requires a new action; custom SQL does not.
            return sqlStatement.StatementType == StatementType.Table;
        }

        public IAbstractConnection Connection { get { return fConnection; } }
    }
}
