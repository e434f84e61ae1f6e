using System;
using System.Linq;

namespace BranoMex.DataAbstract.Server.Sql
{
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  internal sealed class OracleQueryGenerator : QueryGenerator
  {
    /// <summary>
    /// Stored by VisitTop and read by VisitWhere, so the top must be visited before the WHERE
    /// clause to take effect.
    /// </summary>
    private Expression fTop;

    /// <summary>
    /// Set by VisitOrderBy, which then limits the sorted rows instead of VisitWhere.
    /// </summary>
    private bool fIsOrderByExpression;

    private static int GetExpressionValue(Expression expression)
    {
      if (expression == null) return 0;
      int tmp;
      if (int.TryParse(expression.ToString(), out tmp)) return tmp;
      return 0;
    }

    protected override void VisitWhere(WhereClause expression)
    {
      bool hadWhere = expression != null;
      if (hadWhere)
      {
        fOutput.Append(" WHERE ");
        VisitExpression(expression.Condition);
      }
      
      if (fTop != null && !fIsOrderByExpression)
      {
        // A top that is missing or does not parse as an integer becomes 0, so the filter then
        // returns no rows.
        int top_value = GetExpressionValue(fTop);
        var filter_string = string.Format("(ROWNUM <= {0})", top_value);
        // The row limit joins any existing condition with AND; with no WHERE clause it opens its
        // own.
        fOutput.Append(hadWhere ? " AND " : " WHERE ");
        fOutput.Append(filter_string);
      }


    }

    protected override void VisitOrderBy(OrderByQuery aQuery)
    {
      fIsOrderByExpression = true;
      int start = fOutput.Length;
      base.VisitOrderBy(aQuery);
      // ROWNUM is tested before the sort, so the sorted query becomes an inline view whose first
      // rows are kept.
      if (fTop != null)
      {
        fOutput.Insert(start, "SELECT * FROM (");
        fOutput.Append(string.Format(") WHERE (ROWNUM <= {0})", GetExpressionValue(fTop)));
      }
    }

    protected override void VisitTop(Expression expression)
    {

      //Oracle TOP clause must be embedded.
      fTop = expression;
    }

    protected override void VisitSkip(Expression expression)
    {
      throw new NotSupportedException("SKIP clause is not supported by Oracle Query Generator.");
    }

    protected override void VisitBinaryExpression(BinaryExpression expression)
    {
      // Plus means addition only when the operands are numeric; otherwise it becomes string
      // concatenation.
      if (expression.Operator == BinaryOperator.Plus)
      {
        fOutput.Append('(');
        VisitExpression(expression.Left);
        // we need to check if expression has numeric type by checking it's operands
        fOutput.Append(this.ExpressionHasNumericType(expression) ? " + " : " || ");
        VisitExpression(expression.Right);
        fOutput.Append(')');
      }
      else
        base.VisitBinaryExpression(expression);
    }

    public OracleQueryGenerator(DatabaseProfile profile)
      : base(profile)
    {
      fTop = null;
    }
  }
}
