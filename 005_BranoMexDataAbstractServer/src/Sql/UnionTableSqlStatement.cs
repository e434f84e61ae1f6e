/*
 * Presents several source statements as one table by emitting a UNION ALL subquery.
 * AddSourceTableStatement appends a statement and its column mapping to two index-aligned lists,
 * which GetDataSource walks together, one SELECT branch per source. Output columns are named after
 * the union's schema fields, so the indexer maps a name to itself.
 */
using System;
using System.Text;
using System.Collections.Generic;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.Sql
{
    internal class UnionTableSqlStatement : ISqlStatement
    {
        private SchemaFieldCollection fUnionFields;
        private readonly string fTableName;
        private readonly List<ISqlStatement> fSourceStatements;
        private readonly List<SchemaColumnMappingCollection> fSourceMappings;

        [System.Runtime.CompilerServices.IndexerName("DbFieldName")]
        public string this[string schemaFieldName] => schemaFieldName;

        public UnionTableSqlStatement(string name, SchemaFieldCollection fields)
        {
            fTableName = name;
            fUnionFields = fields;
            fSourceStatements = new List<ISqlStatement>(8);
            fSourceMappings = new List<SchemaColumnMappingCollection>(8);
        }

        public string GetDataSource(Func<string, string> quoteIdentifier)
        {
            StringBuilder ds = new StringBuilder(200);
            ds.AppendLine("(");
            for (int i = 0; i < fSourceStatements.Count; i++)
            {
                if (i > 0)
                    ds.AppendLine("UNION ALL");

                ISqlStatement stmt = fSourceStatements[i];
                SchemaColumnMappingCollection dsMappings = fSourceMappings[i];

                ds.AppendLine("SELECT");
                if (fUnionFields != null)
                {
                    foreach (SchemaField item in fUnionFields)
                    {
                        if (item.Name == "@SourceTable")
                            continue;

                        // The mapping gives this field's source column, and the source statement's
                        // indexer turns that into its database column name.
                        string dbName = dsMappings.FindItem(item.Name).SQLOrigin;
                        ds.Append("  ");
                        ds.Append(quoteIdentifier(stmt[dbName]));
                        ds.Append(" AS ");
                        ds.Append(quoteIdentifier(item.Name));
                        ds.Append(", ");
                    }
                }
                // Each field line ends with a comma, so the index column must always follow. It is
                // emitted here rather than in the field loop, which skips @SourceTable.
                ds.Append("  ");
                ds.Append(i);
                ds.Append(" AS ");
                ds.AppendLine(quoteIdentifier("@SourceTable"));
                ds.Append("FROM ");
                // The source's own data source, with an alias that a query as data source needs.
                ds.AppendLine(stmt.GetDataSource(quoteIdentifier) + " " + quoteIdentifier("@Source" + i));
            }

            ds.Append(')');
            return ds.ToString();
        }

        public void AddSourceTableStatement(ISqlStatement statement, SchemaColumnMappingCollection columnMapping)
        {
            fSourceStatements.Add(statement);
            fSourceMappings.Add(columnMapping);
        }

        #region ISqlStatement Members

        /// <summary>
        /// Reported as a select, so a TableNameReference using this statement requires an alias
        /// when none is set.
        /// </summary>
        public StatementType StatementType => StatementType.ssqlSelectStatement;

        public string DbTableName => fTableName;

        #endregion
    }
}
