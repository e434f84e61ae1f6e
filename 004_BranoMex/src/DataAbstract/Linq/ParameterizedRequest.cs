namespace BranoMex.DataAbstract.Linq
{
  using System;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Reflection;

  using BranoMex.DataAbstract.Collections;
  using BranoMex.DataAbstract.Server;

  /// <summary>
  /// Methods for building parameterized requests via Linq.
  /// </summary>
  public static class ParameterizedRequest
  {
    /// <summary>
    /// Attaches parameters to parameterized request if it doesn't already have parameters.
    /// </summary>
    /// <typeparam name="T">table</typeparam>
    /// <param name="query">query built with <see cref="BranoMex.DataAbstract.Collections.ReferenceParameter"/> or <see cref="BranoMex.DataAbstract.Collections.NamedValueParameter"/></param>
    /// <param name="parameters">The query data parameters.</param>
    /// <returns>
    /// new parameterized query
    /// </returns>
    public static IQueryable<T> WithParameters<T>( IQueryable<T> query, DataParameter[] parameters )
    {
      if ( query == null ) throw new ArgumentNullException( "query" );
      if ( parameters == null )
        throw new ArgumentNullException( "parameters" );

      // Calls this same method, so the call is recorded in the expression tree for the provider to
      // read, not run locally.
      MethodInfo mi = typeof( ParameterizedRequest ).GetMethod( "WithParameters" ).MakeGenericMethod( typeof( T ) );

      return query.Provider.CreateQuery<T>(
        Expression.Call( null, mi, query.Expression, Expression.Constant( parameters ) ) );
    }
  }
}
