/*
 * Turns DA SQL trees into Oracle text. TOP becomes a ROWNUM condition in WHERE, or a wrapping
 * inline view when the query is sorted. SKIP throws. IN and NOT IN lists of more than 1000 values
 * are split into parts of at most 1000, joined by OR or AND. Empty table references become DUAL,
 * and a non-numeric Plus becomes ||.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using BranoMex.DataAbstract.Server.DASQL;

namespace BranoMex.DataAbstract.Server.SqlQueryGenerator
{
    internal sealed class OracleQueryGenerator : QueryGenerator
    {
        /// <summary>
        /// Largest number of values written in one IN or NOT IN list.
        /// </summary>
        private const int PARAMETERS_LIST_THRESHOLD = 1000;

        #region Visitor methods

        /// <summary>
        /// Part numbers count from 0; for 2500 items, part 2 takes items 2000 to 2499.
        /// </summary>
        private ValueListExpression GetValueListPart(ValueListExpression source, int part)
        {
            var result = new ValueListExpression();

            var start = part * PARAMETERS_LIST_THRESHOLD;
            var finish = Math.Min(source.Items.Count, start + PARAMETERS_LIST_THRESHOLD);
            for (int i = start; i < finish; i++)
            {
                result.Items.Add(source.Items[i]);
            }

            return result;
        }

        /// <summary>
        /// 2500 values give (2499 / 1000) + 1 = 3 parts. Parts of x IN are joined by OR, and parts
        /// of x NOT IN by AND. Each part has at most 1000 values, so visiting it falls through to
        /// the base output.
        /// </summary>
        private void VisitLongListBinaryExpression(BinaryExpression expression)
        {
            var rightList = (ValueListExpression)expression.Right;
            var expressions = new List<BinaryExpression>(1 + (rightList.Items.Count - 1) / PARAMETERS_LIST_THRESHOLD);
            for (int i = 0; i <= (rightList.Items.Count - 1) / PARAMETERS_LIST_THRESHOLD; i++)
            {
                var item = new BinaryExpression(null, expression.Operator, expression.Left, GetValueListPart(rightList, i));
                expressions.Add(item);
            }

            var joinOperator = expression.Operator == BinaryOperator.In ? " OR " : " AND ";
            
            SQL.Append("(");
            for (int i = 0; i < expressions.Count; i++)
            {
                if (i > 0)
                {
                    SQL.Append(joinOperator);
                }
                VisitBinaryExpression(expressions[i]);
            }
            SQL.Append(")");
        }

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
            throw new NotSupportedException("SKIP clause is not supported by Oracle query Generator");
        }

        protected override void VisitWhere(WhereClauseElement expression)
        {
            var isWhereClausePresent = expression != null;
            if (isWhereClausePresent)
            {
                SQL.Append(" WHERE ");
                VisitExpression(expression.Condition);
            }

            // ROWNUM is tested in WHERE, before any ORDER BY, so a sorted query gets its limit
            // from VisitOrderBy, around the sorted rows.
            if (TopExpression != null && !IsOrderByExpressionPresent)
            {
                // TOP 10 without a WHERE condition appends " WHERE (ROWNUM <= 10)"; with a
                // condition it is joined by AND.
                int top = GetExpressionValue(TopExpression);
                string topCondition = $"(ROWNUM <= {top})";

                SQL.Append(isWhereClausePresent ? " AND " : " WHERE ");
                SQL.Append(topCondition);
            }
        }

        protected override void VisitOrderBy(OrderByQueryExpression expression)
        {
            IsOrderByExpressionPresent = true;
            // The offset is taken before the base writes the query, so the inserted wrapper
            // encloses the whole sorted query.
            var start = SQL.Length;
            base.VisitOrderBy(expression);
            // The sorted query becomes an inline view whose first rows are kept.
            if (TopExpression != null)
            {
                SQL.Insert(start, "SELECT * FROM (");
                SQL.Append($") WHERE (ROWNUM <= {GetExpressionValue(TopExpression)})");
            }
        }

        /// <summary>
        /// Plus gives + for numeric operands and || otherwise; IN and NOT IN with a long value list
        /// are split.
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
            else if (expression.Operator == BinaryOperator.In || expression.Operator == BinaryOperator.NotIn)
            {
                var rightList = expression.Right as ValueListExpression;
                if (rightList?.Items?.Count > PARAMETERS_LIST_THRESHOLD)
                {
                    VisitLongListBinaryExpression(expression);
                }
                else
                {
                    base.VisitBinaryExpression(expression);
                }
            }
            else
            {
                base.VisitBinaryExpression(expression);
            }
        }
        #endregion

        public OracleQueryGenerator(DatabaseProfile databaseProfile) : base(databaseProfile)
        {
        }
    }
}
