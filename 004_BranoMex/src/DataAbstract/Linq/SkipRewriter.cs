/*
 * Walks a tree with the base visitor. VisitSelect only casts the result back to SelectExpression,
 * which gives null for any other node type.
 */
namespace BranoMex.DataAbstract.Linq
{
  using System.Linq.Expressions;

  class SkipRewriter : ExpressionVisitor
  {
    private SkipRewriter()
    {
    }

    public static Expression Rewrite(Expression value)
    {
      return new SkipRewriter().Visit(value);
    }

    protected override System.Linq.Expressions.Expression VisitSelect( BranoMex.DataAbstract.Linq.SelectExpression value )
    {
      return base.VisitSelect( value ) as SelectExpression;
    }
  } 
}
