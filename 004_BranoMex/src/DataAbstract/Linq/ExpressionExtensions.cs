/*
 * Builds equality expressions between a nullable operand and a non-nullable operand of the same
 * underlying type.
 */
using System;
using System.Linq.Expressions;
using System.Text;

namespace BranoMex.DataAbstract.Linq
{
	public static class ExpressionExtensions
	{
		public static Expression MyEqual(this Expression expr1, Expression expr2)
		{
			ExpressionExtensions.ConvertExpressions(ref expr1, ref expr2);
			return (Expression)Expression.Equal(expr1, expr2);
		}

		/// <summary>
		/// Lifts the non-nullable side to the other side's nullable type, for example int with int?
		/// becomes int? with int?, so Expression.Equal receives matching types. Every other pair is
		/// left unchanged.
		/// </summary>
		public static void ConvertExpressions(ref Expression expr1, ref Expression expr2)
		{
			if (expr1.Type == expr2.Type)
				return;
			bool flag1 = Utilities.IsNullableType(expr1.Type);
			bool flag2 = Utilities.IsNullableType(expr2.Type);
			if ((!flag1 && !flag2) || Utilities.GetNonNullable(expr1.Type) != Utilities.GetNonNullable(expr2.Type))
				return;
			if (!flag1)
				expr1 = (Expression)Expression.Convert(expr1, expr2.Type);
			else if (!flag2)
				expr2 = (Expression)Expression.Convert(expr2, expr1.Type);
		}
	}
}
