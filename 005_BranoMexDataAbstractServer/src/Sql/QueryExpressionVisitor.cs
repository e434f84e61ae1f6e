/*
 * Walks a parsed query tree depth-first and calls one overridable hook per node kind, so a
 * subclass that inspects or collects some nodes overrides only that hook and inherits the
 * traversal. Visit is the entry point and dispatches a select, an ORDER BY wrapper or a union. A
 * select walks its FROM references, items, WHERE condition and GROUP BY expressions, reaching
 * nested expressions, subqueries and tables through VisitExpression and VisitTableReference. Each
 * dispatcher throws NotSupportedException for a node type it does not list, and fQueriesStack
 * records which selects enclose the node being visited.
 */
using System;
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.Sql
{
    public class QueryExpressionVisitor
    {
        /// <summary>
        /// Holds the selects being walked, with the innermost on top. VisitSelect pushes on entry
        /// and pops on exit, so a hook reached from a subquery can peek at its own select. Order-by
        /// and union wrappers are not pushed.
        /// </summary>
        protected Stack<QueryExpression> fQueriesStack = new Stack<QueryExpression>();

        /// <summary>
        /// Children are visited in a fixed order: FROM references, then select items, then the
        /// WHERE condition, then GROUP BY. Any of these parts may be null and is then skipped.
        /// </summary>
        protected virtual void VisitSelect(Select query)
        {
            fQueriesStack.Push(query);
            if (query.From != null)
            {
                foreach (var item in query.From)
                {
                    VisitTableReference(item);
                }
            }
            if (query.Items != null)
            {
                foreach (var item in query.Items)
                {
                    VisitSelectItem(item);
                }
            }
            if (query.WhereClause != null)
            {
                VisitExpression(query.WhereClause.Condition);
            }
            if (query.GroupByClause != null)
            {
                VisitGroupBy(query.GroupByClause);
            }
            fQueriesStack.Pop();
        }

        /// <summary>
        /// The wrapped query is walked before the sort items. The sort hook is empty by default, so
        /// expressions inside sort items are not visited.
        /// </summary>
        protected virtual void VisitOrderBy(OrderByQuery query)
        {
            Visit(query.Query);
            if (query.Items != null)
            {
                foreach (var item in query.Items)
                {
                    VisitSortSpecification(item);
                }
            }
        }

        protected virtual void VisitGroupBy(GroupByClause query)
        {
            if (query.Conditions != null)
            {
                foreach (var item in query.Conditions)
                {
                    VisitExpression(item);
                }
            }
        }

        /// <summary>
        /// Left branch first, then right, and each may itself be a union, order-by or select.
        /// </summary>
        protected virtual void VisitUnion(UnionSelect query)
        {
            Visit(query.Left);
            Visit(query.Right);
        }

        /// <summary>
        /// A named table is a leaf by default, a join descends into its table and condition, and a
        /// subquery goes back through Visit.
        /// </summary>
        protected virtual void VisitTableReference(TableReference table)
        {
            if (table is TableNameReference)
                VisitTableNameReference((TableNameReference)table);
            else if (table is TableJoinReference)
                VisitTableJoinReference((TableJoinReference)table);
            else if (table is TableSubqueryReference)
                VisitTableSubqueryReference((TableSubqueryReference)table);
            else
                throw new NotSupportedException();
        }

        protected virtual void VisitTableNameReference(TableNameReference table)
        {

        }

        /// <summary>
        /// A null Condition does no harm, because VisitExpression returns at once on null.
        /// </summary>
        protected virtual void VisitTableJoinReference(TableJoinReference table)
        {
            VisitTableReference(table.Table);
            VisitExpression(table.Condition);
        }

        /// <summary>
        /// Because this goes through Visit, a select used as a derived table is pushed on
        /// fQueriesStack like any other.
        /// </summary>
        protected virtual void VisitTableSubqueryReference(TableSubqueryReference table)
        {
            Visit(table.Query);
        }

        protected virtual void VisitSelectItem(SelectItem item)
        {
            var expressionItem = item as ExpressionSelectItem;
            if (expressionItem != null)
                VisitExpressionSelectItem(expressionItem);
            else
            {
                var asteriskItem = item as AsteriskSelectItem;
                if (asteriskItem != null)
                    VisitAsteriskSelectItem(asteriskItem);
                else
                    throw new NotSupportedException();
            }
        }

        protected virtual void VisitExpressionSelectItem(ExpressionSelectItem item)
        {
            VisitExpression(item.Value);
        }

        protected virtual void VisitAsteriskSelectItem(AsteriskSelectItem item)
        {

        }

        /// <summary>
        /// Null returns without calling a hook, so callers may pass optional parts directly. The
        /// is-checks run top to bottom and the first match wins, and QueryExpression comes first so
        /// that a subquery inside an expression is walked as a full query.
        /// </summary>
        protected virtual void VisitExpression(Expression expression)
        {
            if (expression == null)
                return;

            if (expression is QueryExpression)
                Visit((QueryExpression)expression);
            else if (expression is BinaryExpression)
                VisitBinaryExpression((BinaryExpression)expression);
            else if (expression is BetweenExpression)
                VisitBetweenExpression((BetweenExpression)expression);
            else if (expression is UnaryExpression)
                VisitUnaryExpression((UnaryExpression)expression);
            else if (expression is ValueExpression)
                VisitValueExpression((ValueExpression)expression);
            else if (expression is NumberExpression)
                VisitNumberExpression((NumberExpression)expression);
            else if (expression is StringExpression)
                VisitStringExpression((StringExpression)expression);
            else if (expression is IdentifierExpression)
                VisitIdentifierExpression((IdentifierExpression)expression);
            else if (expression is ParameterExpression)
                VisitParameterExpression((ParameterExpression)expression);
            else if (expression is CastExpression)
                VisitCastExpression((CastExpression)expression);
            else if (expression is FunctionExpression)
                VisitFunctionExpression((FunctionExpression)expression);
			else if (expression is CustomFunctionExpression)
				VisitCustomFunctionExpression((CustomFunctionExpression) expression);
			else if (expression is SetFunctionExpression)
				VisitSetFunctionExpression((SetFunctionExpression)expression);
			else if (expression is ValueList)
				VisitValueListExpression((ValueList)expression);
			else
                throw new NotSupportedException();
        }

        protected virtual void VisitNameElement(NameElement expression)
        {

        }

        /// <summary>
        /// The left operand is visited before the right one, so collectors see operands in
        /// left-to-right order.
        /// </summary>
        protected virtual void VisitBinaryExpression(BinaryExpression expression)
        {
            VisitExpression(expression.Left);
            VisitExpression(expression.Right);
        }

        /// <summary>
        /// The unary and value-list hooks descend into their children. Between, function and cast
        /// hooks do nothing by default and do not descend, so parameters and tables inside them
        /// are not reached unless a subclass overrides them.
        /// </summary>
        protected virtual void VisitUnaryExpression(UnaryExpression expression)
        {
            VisitExpression(expression.Value);
        }

        protected virtual void VisitValueExpression(ValueExpression expression)
        {

        }

        protected virtual void VisitNumberExpression(NumberExpression expression)
        {

        }

        protected virtual void VisitStringExpression(StringExpression expression)
        {

        }

        protected virtual void VisitIdentifierExpression(IdentifierExpression expression)
        {

        }

        protected virtual void VisitParameterExpression(ParameterExpression expression)
        {

        }

        protected virtual void VisitCastExpression(CastExpression expression)
        {

        }

        protected virtual void VisitFunctionExpression(FunctionExpression expression)
        {

        }

		/// <summary>
		/// Custom and set function nodes are leaves by default as well, and their arguments are not
		/// walked.
		/// </summary>
		protected virtual void VisitCustomFunctionExpression(CustomFunctionExpression expression)
		{

		}

		protected virtual void VisitSetFunctionExpression(SetFunctionExpression expression)
		{

		}

		protected virtual void VisitBetweenExpression(BetweenExpression expression)
		{

		}

		/// <summary>
		/// Each list item goes back through VisitExpression, so parameters or subqueries inside the
		/// list are reached.
		/// </summary>
		protected virtual void VisitValueListExpression(ValueList expression)
		{
			foreach (var item in expression.Items)
				VisitExpression(item);
		}

		protected virtual void VisitSortSpecification(SortSpecification expression)
		{

		}

        /// <summary>
        /// Also reached from VisitExpression and from table subqueries, so nested queries re-enter
        /// here and get the same dispatch.
        /// </summary>
        public virtual void Visit(QueryExpression query)
        {
            if (query is Select)
                VisitSelect((Select)query);
            else if (query is OrderByQuery)
                VisitOrderBy((OrderByQuery)query);
            else if (query is UnionSelect)
                VisitUnion((UnionSelect)query);
            else
                throw new NotSupportedException();

        }
    }
}
