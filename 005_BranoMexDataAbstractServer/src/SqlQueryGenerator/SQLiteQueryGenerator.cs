/*
 * Writes SQLite SQL by overriding the base generator. TOP and SKIP are stored rather than emitted.
 * They are written later as one LIMIT/OFFSET clause: after ORDER BY when one is visited, otherwise
 * after the whole SELECT. Every Plus operator is written as SQLite's || concatenation.
 */
namespace BranoMex.DataAbstract.Server.SqlQueryGenerator
{
  using global::BranoMex.DataAbstract.Server.DASQL;

  //------------------------------------------------------------
  internal class SQLiteQueryGenerator : QueryGenerator
  {
    //--------------------------------------------------------
    private void AddLimitClause()
    {
      // Without a top or a skip, no clause is written.
      if (SkipExpression == null && TopExpression == null)
      {
        return;
      }

      SQL.Append(" LIMIT ");
      if (TopExpression != null)
      {
        VisitExpression(TopExpression);
      }
      else
      {
        // SQLite only accepts OFFSET after a LIMIT, so a skip alone gets a very large LIMIT as
        // filler. For example, skip 10 with no top gives LIMIT 999999999999999 OFFSET 10.
        SQL.Append("999999999999999");
      }

      if (SkipExpression != null)
      {
        SQL.Append(" OFFSET ");
        VisitExpression(SkipExpression);
      }

      SQL.Append(" ");
    }

    //--------------------------------------------------------
    protected override void VisitTop(Expression expression)
    {
      // handle in VisitSelect and VisitOrderBy
      TopExpression = expression;
    }

    //--------------------------------------------------------
    protected override void VisitSkip(Expression expression)
    {
      // handle in VisitSelect and VisitOrderBy
      SkipExpression = expression;
    }

    //--------------------------------------------------------
    protected override void VisitSelect(SelectExpression expression)
    {
      base.VisitSelect(expression);

      // When an ORDER BY was visited, its override has already written the clause, so this check
      // avoids a second LIMIT.
      if (!IsOrderByExpressionPresent)
      {
        AddLimitClause();
      }
    }

    //--------------------------------------------------------
    protected override void VisitOrderBy(OrderByQueryExpression expression)
    {
      // Set before the base call so that VisitSelect, which checks the flag afterwards, knows the
      // clause was written here.
      IsOrderByExpressionPresent = true;

      base.VisitOrderBy(expression);

      AddLimitClause();
    }

    //--------------------------------------------------------
    protected override void VisitBinaryExpression(BinaryExpression expression)
    {
      if (expression.Operator != BinaryOperator.Plus)
      {
        base.VisitBinaryExpression(expression);
        return;
      }

      // The parentheses keep the concatenation grouped inside larger expressions. For example, a +
      // b becomes (a || b).
      SQL.Append("(");
      VisitExpression(expression.Left);
      SQL.Append(" || ");
      VisitExpression(expression.Right);
      SQL.Append(")");
    }

    //--------------------------------------------------------
    public SQLiteQueryGenerator(DatabaseProfile databaseProfile) : base(databaseProfile)
    {
    }
  }
}
