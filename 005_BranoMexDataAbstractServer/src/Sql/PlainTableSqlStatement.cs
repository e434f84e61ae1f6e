/*
 * Adapts a schema SQL statement to ISqlStatement. It maps schema field names to their database
 * column origins and produces the source text to select from. That text is the quoted target table
 * for a Table statement, or the statement's own SQL in parentheses for an SQL statement.
 */
using System;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.Sql {
    class PlainTableSqlStatement : ISqlStatement {
        readonly SchemaSQLStatement fStatement;

        /// <summary>
        /// IndexerName makes other .NET languages see this indexer as a property named DbFieldName.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("DbFieldName")]
        public string this[string schemaFieldName] {
            // The null-conditional operator returns null instead of throwing when FindItem gives
            // no mapping for the field.
            get { return fStatement.ColumnMappings.FindItem(schemaFieldName)?.SQLOrigin; }
        }

        public PlainTableSqlStatement(SchemaSQLStatement statement) {
            fStatement = statement;
        }

        /// <summary>
        /// The caller supplies quoteIdentifier, so the table name is quoted in the caller's style.
        /// </summary>
        public String GetDataSource(Func<String, String> quoteIdentifier) {
            switch (fStatement.StatementType) {
                case StatementType.Table:
                    return quoteIdentifier(DbTableName);
                case StatementType.SQL:
                    // Custom SQL is wrapped in parentheses so it can stand where a table name
                    // would go; for example, SELECT * FROM T becomes " (SELECT * FROM T )".
                    return " ("
            + fStatement.SQL
            + " )";
                default:
                    // Any other statement type throws, and the message names both the type and the
                    // table.
                    throw new DASchemaException("Incompatible Statement type {0} is used for table {1}", fStatement.StatementType, DbTableName);
            }
        }

        public StatementType StatementType { get { return fStatement.StatementType; } }


        public String DbTableName {
            get {
                return fStatement.TargetTable;
            }
        }
    }
}
