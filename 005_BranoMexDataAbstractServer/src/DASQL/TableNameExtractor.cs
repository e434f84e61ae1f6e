/*
 * Walks a query tree with the visitor base and collects the name of each table-name reference it
 * meets, in visit order, duplicates included.
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.DASQL
{
    internal sealed class TableNameExtractor : QueryExpressionVisitor
    {
        private readonly List<string> _tableNames;

        protected TableNameExtractor()
        {
            _tableNames = new List<string>();
        }

        protected override void VisitTableNameReference(TableNameReferenceElement table)
        {
            _tableNames.Add(table.TableName);
        }

        public static string[] GetTableNames(QueryExpression query)
        {
            // A fresh extractor for each call keeps names from separate queries from mixing.
            var isolator = new TableNameExtractor();

            isolator.Visit(query);

            return isolator._tableNames.ToArray();
        }
    }
}
