/*
 * Turns DA SQL trees into PostgreSQL text. Equality tests between a boolean field and a number are
 * rewritten to TRUE or FALSE, and a non-numeric Plus becomes ||. TOP and SKIP are recorded and
 * written as LIMIT and OFFSET after the ORDER BY, or after the SELECT when there is none.
 */
using BranoMex.DataAbstract.Server.DASQL;

namespace BranoMex.DataAbstract.Server.SqlQueryGenerator
{
    internal class PostgreSqlQueryGenerator : QueryGenerator
    {
        /// <summary>
        /// Accepts a boolean field on either side with a number on the other, for = and &lt;&gt;
        /// only. Nothing is written before it returns false, so the caller can fall back to the
        /// base. For example, flag = 1 gives (flag = TRUE) and 0 &lt;&gt; flag gives (flag &lt;&gt;
        /// FALSE).
        /// </summary>
        private bool ReplaceComparisonBooleanFields(BinaryExpression expression)
        {
            var leftExpression = expression.Left as IdentifierExpression;
            NumberExpression rightExpression = null;
            if (leftExpression != null && FieldHasBooleanType(leftExpression))
            {
                rightExpression = expression.Right as NumberExpression;
            }
            else
            {
                leftExpression = expression.Right as IdentifierExpression;
                if (leftExpression != null && FieldHasBooleanType(leftExpression))
                {
                    rightExpression = expression.Left as NumberExpression;
                }
            }

            if (rightExpression == null || leftExpression == null)
            {
                return false;
            }

            if (expression.Operator != BinaryOperator.Equals && expression.Operator != BinaryOperator.NotEquals)
            {
                return false;
            }

            SQL.Append("(");
            VisitExpression(leftExpression);

            switch (expression.Operator)
            {
                case BinaryOperator.Equals:
                    SQL.Append(" = ");
                    break;
                case BinaryOperator.NotEquals:
                    SQL.Append(" <> ");
                    break;
            }

            // Any positive number counts as TRUE; zero and negative numbers count as FALSE.
            if (rightExpression.Value > 0)
            {
                SQL.Append("TRUE");
            }
            else
            {
                SQL.Append("FALSE");
            }
            
            SQL.Append(")");

            return true;
        }

        /// <summary>
        /// Top 10 with skip 20 appends " LIMIT 10 OFFSET 20 "; with neither set, only a space is
        /// added.
        /// </summary>
        private void AddLimitClause()
        {
            if (TopExpression != null)
            {
                SQL.Append(" LIMIT ");
                VisitExpression(TopExpression);
            }

            if (SkipExpression != null)
            {
                SQL.Append(" OFFSET ");
                VisitExpression(SkipExpression);
            }

            SQL.Append(" ");
        }

        protected override void VisitTop(Expression expression)
        {
            TopExpression = expression;
        }

        protected override void VisitSkip(Expression expression)
        {
            SkipExpression = expression;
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
        /// The flag makes VisitSelect skip its own LIMIT, so only this one is written, after the
        /// sort items.
        /// </summary>
        protected override void VisitOrderBy(OrderByQueryExpression expression)
        {
            IsOrderByExpressionPresent = true;
            base.VisitOrderBy(expression);
            AddLimitClause();
        }

        /// <summary>
        /// When the boolean rewrite does not apply, the base writes the expression.
        /// </summary>
        protected override void VisitBinaryExpression(BinaryExpression expression)
        {
            if (expression.Operator == BinaryOperator.Plus)
            {
                SQL.Append("(");
                VisitExpression(expression.Left);
                SQL.Append(ExpressionHasNumericType(expression) ? " + " : " || ");
                VisitExpression(expression.Right);
                SQL.Append(")");
            }
            else if (!ReplaceComparisonBooleanFields(expression))
            {
                base.VisitBinaryExpression(expression);
            }
        }

        public PostgreSqlQueryGenerator(DatabaseProfile databaseProfile) : base(databaseProfile)
        {
        }
    }
}
