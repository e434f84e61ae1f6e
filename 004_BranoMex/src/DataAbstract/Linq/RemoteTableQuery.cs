/*
 * Represents a LINQ query as an expression plus the remote provider that runs it. Each
 * enumeration, through either GetEnumerator or GetEnumerable, executes the whole expression again
 * through the provider. ToString returns the query text and does not run the query. The
 * parameterless constructor leaves both fields null; RemoteTable's constructor sets them before
 * use.
 */
namespace BranoMex.DataAbstract.Linq
{
  #region Using Directives

  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Linq.Expressions;

  #endregion

  public class RemoteTableQuery<T> : IOrderedQueryable<T>, IRemoteTableQuery
  {
    internal IRemoteQueryProvider fProvider;
    #region Construction

    public RemoteTableQuery() { }

    public RemoteTableQuery(IRemoteQueryProvider aProvider, Expression aExpression)
    {
      if (aProvider == null)
        throw new ArgumentNullException("aProvider");

      if (aExpression == null)
        throw new ArgumentNullException("aExpression");

      fProvider = aProvider;
      fExpression = aExpression;
    }

    #endregion
    #region IQueryable Members

    public IQueryProvider Provider
    {
      get { return fProvider as IQueryProvider; }
    }

    private Expression fExpression;

    public Expression Expression
    {
      get { return fExpression; }
      internal set { fExpression = value; }
    }

    public Type ElementType
    {
      get { return typeof(T); }
    }

    public IEnumerable GetEnumerable()
    {
      return fProvider.Execute(fExpression) as IEnumerable;
    }

    #endregion
    #region IEnumerable Members

    public IEnumerator<T> GetEnumerator()
    {
      // The result is cast with as. A result that is not IEnumerable<T> becomes null, and calling
      // GetEnumerator on it throws NullReferenceException.
      return (fProvider.Execute(fExpression) as IEnumerable<T>).GetEnumerator();
    }

    public IEnumerator GetEnumerator2()
    {
      return (fProvider.Execute(fExpression) as IEnumerable).GetEnumerator();
    }

    IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator2();
    }
    #endregion
    #region IObject 

    public override string ToString()
    {
      return fProvider.GetQueryText(fExpression);
    }

    #endregion
  }
}
