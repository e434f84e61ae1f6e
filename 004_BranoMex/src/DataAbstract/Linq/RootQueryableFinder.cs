/*
 * Finds the first IQueryable-typed node in an expression tree, or null if there is none. The type
 * check runs after the base visit has walked a node's children, so inner nodes are checked before
 * their parents.
 */
namespace BranoMex.DataAbstract.Linq
{
  using System;
  using System.Linq.Expressions;
  using System.Linq;

  class RootQueryableFinder : ExpressionVisitor
  {
    private Expression fRoot;

    public static Expression Find( Expression expression )
    {
      RootQueryableFinder visitor = new RootQueryableFinder();
      visitor.Visit( expression );
      return visitor.fRoot;
    }

    public override Expression Visit( Expression expression )
    {
      var res = base.Visit( expression );
      if ( fRoot == null && res != null && res.Type != null
        && typeof( IQueryable ).IsAssignableFrom( res.Type ) )
        fRoot = res;

      return res;
    }
  }
}
