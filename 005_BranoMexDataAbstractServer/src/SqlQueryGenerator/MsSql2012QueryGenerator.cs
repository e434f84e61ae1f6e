/*
 * Turns DA SQL trees into SQL Server 2012+ text, inserting TOP at a saved offset when there is no
 * SKIP and otherwise appending OFFSET ... ROWS with an optional FETCH NEXT ... ROWS ONLY after the
 * ORDER BY. The insertion offset is pushed and popped with each output stash, and Visit keeps an
 * enclosing query's TOP safe from nested queries. AddFetchClause clears the expressions it uses,
 * so each query spends its own TOP and SKIP once.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using BranoMex.DataAbstract.Server.DASQL;

namespace BranoMex.DataAbstract.Server.SqlQueryGenerator
{
	internal class MsSql2012QueryGenerator : MsSql2000QueryGenerator
	{
		#region Private members

		/// <summary>
		/// Saved TOP offsets, one per active output stash.
		/// </summary>
		private readonly Stack<int> _topPositionStash;
		private int _topPosition;

		/// <summary>
		/// Skip 20 with top 10 appends " OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY"; skip 20 alone
		/// stops after " ROWS".
		/// </summary>
		private void AddFetchClause(bool orderExpressionPresent)
		{
            if (SkipExpression == null && TopExpression == null)
            {
                return;
            }

            if (SkipExpression == null)
            {
                string topClause = " TOP " + GetExpressionValue(TopExpression);
                SQL.Insert(_topPosition, topClause);
                // Cleared so an enclosing query does not emit the same TOP again.
                TopExpression = null;
                return;
            }

            // OFFSET is only valid after ORDER BY, so a SKIP reached without one is rejected.
            if (!orderExpressionPresent)
            {
                throw new DAException("SKIP clause cannot be used without ORDER BY clause in MS SQL 2012+ statement generator");
            }

		    SQL.Append(" OFFSET ");
		    SQL.Append(GetExpressionValue(SkipExpression));
            SQL.Append(" ROWS");
		    if (TopExpression != null)
		    {
		        SQL.Append(" FETCH NEXT ");
                SQL.Append(GetExpressionValue(TopExpression));
                SQL.Append(" ROWS ONLY");
		    }

		    TopExpression = null;
		    SkipExpression = null;
		}

		#endregion

        protected override void StashOutput()
        {
            base.StashOutput();
            _topPositionStash.Push(_topPosition);
            // A stashed buffer starts empty, so its offsets count from 0.
            _topPosition = 0;
        }

        protected override void RestoreStashedOutput()
        {
            base.RestoreStashedOutput();
            _topPosition = _topPositionStash.Pop();
        }

        public override void Visit(QueryExpression query)
        {
            // A query nested in FROM or WHERE is written in place and takes TopExpression for its
            // own TOP, which it clears; the enclosing query's TOP, read before, is put back.
            var enclosingTop = TopExpression;
            var enclosingTopPosition = _topPosition;
            TopExpression = null;
            base.Visit(query);
            if (enclosingTop != null)
            {
                TopExpression = enclosingTop;
                _topPosition = enclosingTopPosition;
            }
        }

		/// <summary>
		/// Only records; AddFetchClause later inserts TOP at this offset.
		/// </summary>
		protected override void VisitTop(Expression expression)
		{
		    TopExpression = expression;
		    _topPosition = SQL.Length;
        }

		protected override void VisitSkip(Expression expression)
		{
		    SkipExpression = expression;
		}

        protected override void VisitSelect(SelectExpression expression)
        {
            base.VisitSelect(expression);

            // Queries with ORDER BY get their fetch clause in VisitOrderBy instead, after the sort
            // items.
            if (!IsOrderByExpressionPresent)
		    {
		        AddFetchClause(false);
		    }
        }

        protected override void VisitOrderBy(OrderByQueryExpression expression)
        {
            IsOrderByExpressionPresent = true;
            base.VisitOrderBy(expression);
            AddFetchClause(true);
        }

		public MsSql2012QueryGenerator(DatabaseProfile databaseProfile) : base(databaseProfile)
		{
		    _topPositionStash = new Stack<int>();
		    _topPosition = 0;
		}
    }
}
