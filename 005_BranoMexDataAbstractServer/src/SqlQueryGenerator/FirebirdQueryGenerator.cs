/*
 * Adapts SQL generation to Firebird: an empty table reference becomes RDB$DATABASE, a row limit
 * becomes FIRST, and a plus on non-numeric operands becomes the || concatenation operator.
 */
using BranoMex.DataAbstract.Server.DASQL;

namespace BranoMex.DataAbstract.Server.SqlQueryGenerator
{
	internal class FirebirdQueryGenerator : QueryGenerator
	{
		public FirebirdQueryGenerator(DatabaseProfile databaseProfile) : base(databaseProfile)
		{ }

		protected override void VisitEmptyTableReference(EmptyTableReferenceElement table)
		{
			SQL.Append("RDB$DATABASE");
		}

		protected override void VisitTop(Expression expression)
		{
			SQL.Append(" FIRST ");
			VisitExpression(expression);
		}

		protected override void VisitSkip(Expression expression)
		{
			SQL.Append(" SKIP ");
			VisitExpression(expression);
		}

		protected override void VisitBinaryExpression(BinaryExpression expression)
		{
			if (expression.Operator == BinaryOperator.Plus)
			{
				SQL.Append("(");
				VisitExpression(expression.Left);
				// ExpressionHasNumericType chooses the operator, so with text operands a + b is
				// written as (a || b); the parentheses keep the result grouped.
				SQL.Append(ExpressionHasNumericType(expression) ? " + " : " || ");
				VisitExpression(expression.Right);
				SQL.Append(")");
			}
			else
				base.VisitBinaryExpression(expression);
		}
	}
}
