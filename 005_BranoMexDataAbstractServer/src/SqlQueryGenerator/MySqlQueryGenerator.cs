/*
 * Turns DA SQL trees into MySQL text: TOP and SKIP are recorded and written as one LIMIT clause
 * after the ORDER BY, or after the SELECT when there is none. Empty table references become DUAL,
 * and a string Plus becomes CONCAT.
 */
#pragma warning disable 1591

using BranoMex.DataAbstract.Server.DASQL;

namespace BranoMex.DataAbstract.Server.SqlQueryGenerator
{
	 internal class MySqlQueryGenerator : QueryGenerator
	{
		#region Private members

		/// <summary>
		/// Skip 20 with top 10 appends " LIMIT 20, 10 ", skip 20 alone " LIMIT 20, 999999999999999
		/// ", and top 10 alone " LIMIT 10 ".
		/// </summary>
		private void AddLimitClause()
		{
            if (SkipExpression == null && TopExpression == null)
            {
                return;
            }

            SQL.Append(" LIMIT ");
            if (SkipExpression != null)
            {
                VisitExpression(SkipExpression);
                SQL.Append(", ");
                if (TopExpression != null)
                {
                    VisitExpression(TopExpression);
                }
                else
                {
                    SQL.Append("999999999999999");
                }
            }
            else
            {
                VisitExpression(TopExpression);
            }
		    SQL.Append(" ");
		}

		#endregion

		#region Visitor methods

        /// <summary>
        /// Stands in for a missing table, as in SELECT 1 FROM DUAL.
        /// </summary>
        protected override void VisitEmptyTableReference(EmptyTableReferenceElement table)
        {
            SQL.Append("DUAL");
        }

	    protected override void VisitTop(Expression expression)
		{
		    TopExpression = expression;
		}

		protected override void VisitSkip(Expression expression)
		{
            SkipExpression = expression;
		}

        /// <summary>
        /// The flag makes VisitSelect skip its own LIMIT, so only this one is written, after the
        /// sort items.
        /// </summary>
        protected override void VisitOrderBy(OrderByQueryExpression expression)
        {
            IsOrderByExpressionPresent = true;
            base.VisitOrderBy(expression);
            AddLimitClause();
        }

        protected override void VisitSelect(SelectExpression expression)
        {
            base.VisitSelect(expression);

            if (!IsOrderByExpressionPresent)
		    {
		        AddLimitClause();
		    }
        }

        /// <summary>
        /// Only Plus is handled here: numeric operands give (a + b); any other type gives CONCAT(a,
        /// b).
        /// </summary>
        protected override void VisitBinaryExpression(BinaryExpression expression)
        {
            if (expression.Operator != BinaryOperator.Plus)
            {
                base.VisitBinaryExpression(expression);
                return;
            }

            if (ExpressionHasNumericType(expression))
            {
                SQL.Append("(");
                VisitExpression(expression.Left);;
                SQL.Append(" + ");
                VisitExpression(expression.Right);
                SQL.Append(")");
            }
            else
            {
                SQL.Append("CONCAT(");
                VisitExpression(expression.Left);
                SQL.Append(", ");
                VisitExpression(expression.Right);
                SQL.Append(")");
            }
        }

		#endregion

        public MySqlQueryGenerator(DatabaseProfile databaseProfile) : base(databaseProfile)
		{
		}
	}
}
