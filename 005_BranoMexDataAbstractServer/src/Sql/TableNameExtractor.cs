/*
 * Two visitors that each collect one node kind from a query tree: parameters and plain table
 * names. Each static method builds a fresh extractor, walks the query and returns its list, so no
 * state survives between calls. The protected constructors mean only these methods create
 * instances.
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.Sql
{
    sealed class ParameterExtractor : QueryExpressionVisitor
    {
        private readonly List<ParameterExpression> fParams;

        protected ParameterExtractor()
        {
            fParams = new List<ParameterExpression>();
        }

        protected override void VisitParameterExpression(ParameterExpression expression)
        {
            fParams.Add(expression);
        }

        /// <summary>
        /// Every occurrence is kept in walk order, duplicates included, and QueryProcessor drops
        /// repeats itself.
        /// </summary>
        public static List<ParameterExpression> ExtractParams(QueryExpression query)
        {
            ParameterExtractor extractor = new ParameterExtractor();
            extractor.Visit(query);
            return extractor.fParams;
        }
    }

    sealed class TableNameExtractor : QueryExpressionVisitor
    {
        private readonly List<string> fTableNames;

        protected TableNameExtractor()
        {
            fTableNames = new List<string>();
        }

        protected override void VisitTableNameReference(TableNameReference table)
        {
			fTableNames.Add(table.TableName);
        }

        public static string[] GetTableNames(QueryExpression query)
        {
            TableNameExtractor extractor = new TableNameExtractor();
            extractor.Visit(query);
            return extractor.fTableNames.ToArray();
        }
    }
}
