using System;
using System.Collections.Generic;
using System.Linq.Expressions;

#if XAMARINIOS || XAMARINANDROID
using Remotion.Linq;
#endif

namespace BranoMex.DataAbstract.Linq
{
    /// <summary>
    /// ColumnMapper
    /// </summary>
    internal class ColumnMapper : ExpressionVisitor
    {
        private readonly HashSet<TableAlias> fOldAliases;
        private readonly TableAlias fNewAlias;

        public ColumnMapper(HashSet<TableAlias> oldAliases, TableAlias newAlias)
        {
            fOldAliases = oldAliases;
            fNewAlias = newAlias;
        }

        protected override Expression VisitColumn(ColumnExpression expression)
        {
            if (fOldAliases.Contains(expression.Alias))
            {
                return new ColumnExpression(expression.Type, fNewAlias, expression.Name);
            }
            return expression;
        }

        public static Expression Map(HashSet<TableAlias> oldAliases, TableAlias newAlias, Expression expression)
        {
            return new ColumnMapper(oldAliases, newAlias).Visit(expression);
        }
    }
}
