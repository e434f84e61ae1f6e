/*
 * Turns DA SQL trees into SQL Server 2008 text, where TOP is spliced in at a saved offset and SKIP
 * is done with a ROW_NUMBER column inside a wrapping outer SELECT. Visiting the outermost query
 * records its select item names, its TOP and SKIP expressions and the offset right after SELECT.
 * The outermost ORDER BY is written into a stashed buffer so AddFetchClause gets it as a string.
 * AddFetchClause then either inserts TOP and appends that clause, or builds the row-number
 * wrapper. A nesting counter, kept in step by StashOutput and RestoreStashedOutput, lets inner
 * queries write TOP in place and rejects SKIP in them.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BranoMex.DataAbstract.Server.DASQL;

namespace BranoMex.DataAbstract.Server.SqlQueryGenerator
{
	internal class MsSql2008QueryGenerator : MsSql2000QueryGenerator
	{
	    /// <summary>
	    /// Base name of the row number column; the suffix is added until it matches no select item
	    /// name.
	    /// </summary>
	    private const string ROW_NUMBER_FIELD_NAME = "Row#";
        private const string ROW_NUMBER_FIELD_SUFFIX = "#";

	    /// <summary>
	    /// Zero while the outermost query's output is being written; raised by each StashOutput and
	    /// lowered by each RestoreStashedOutput.
	    /// </summary>
	    private int _queryNestingLevel;
	    /// <summary>
	    /// Offset in SQL where TOP or the ROW_NUMBER column is inserted; -1 until VisitTop or
	    /// VisitSkip sets it.
	    /// </summary>
	    private int _topPosition;
	    /// <summary>
	    /// Names of the outermost select items, listed by the outer SELECT and checked so the row
	    /// number column gets a distinct name.
	    /// </summary>
	    private readonly IList<string> _selectItemNames;

	    /// <summary>
	    /// Cleared by an outermost asterisk item or an item with no name, since the outer SELECT
	    /// must list every column by name.
	    /// </summary>
	    private bool _allowSkipStatement;

        /// <summary>
        /// Used when there is no SKIP; inserting TOP at the saved offset does not move the end of
        /// SQL, where the ORDER BY is appended.
        /// </summary>
        private void AddSimpleTopOrderByClause(string orderByClause)
	    {
            if (TopExpression != null)
            {
                string topClause = " TOP " + GetExpressionValue(TopExpression);
                SQL.Insert(_topPosition, topClause);
            }

            if (!String.IsNullOrEmpty(orderByClause))
            {
                SQL.Append(" ");
                SQL.Append(orderByClause);
            }	    
	    }

        /// <summary>
        /// The check ignores case: with items "row#" and "ROW##" the loop yields "Row###", which is
        /// returned quoted.
        /// </summary>
        private string GetUniqueRowNumberFieldName()
	    {
            string fieldName = ROW_NUMBER_FIELD_NAME;

            var existingNames = _selectItemNames.Select(x => x.ToUpperInvariant()).ToList();
            while (existingNames.Contains(fieldName.ToUpperInvariant()))
            {
                fieldName += ROW_NUMBER_FIELD_SUFFIX;
            }

            return QuoteIdentitifer(fieldName);
	    }

	    /// <summary>
	    /// Goes in at the TOP offset, so it becomes the first select column and its trailing comma
	    /// separates it from the items written after it.
	    /// </summary>
	    private void AddRowNumberField(string orderByClause, string fieldName)
	    {
            string rowNumberClause = " ROW_NUMBER() OVER(" + orderByClause + ") AS " + fieldName + ",";
	        SQL.Insert(_topPosition, rowNumberClause);
	    }

	    /// <summary>
	    /// Lists only the recorded names, so the row number column is left out of the final result.
	    /// </summary>
	    private void AddOuterSelectDefinition()
	    {
            var builder = new StringBuilder(200);

            builder.Append("SELECT ");
            for (int i = 0; i < _selectItemNames.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(", ");
                }

                builder.Append(QuoteIdentitifer(_selectItemNames[i]));
            }
            builder.AppendLine(" FROM (");

            SQL.Insert(0, builder);
	    }

	    /// <summary>
	    /// Closes the derived table T and keeps one page of rows ordered by row number; top 10 with
	    /// skip 20 gives BETWEEN 21 AND 30, and a top that is not positive with skip 20 gives &gt;
	    /// 20.
	    /// </summary>
	    private void AddOuterSelectConditions(string fieldName)
	    {
	        var builder = new StringBuilder(200);

            builder.AppendLine();
            builder.Append(") T");

            int top = GetExpressionValue(TopExpression);
            int skip = GetExpressionValue(SkipExpression);

            builder.Append(" WHERE ");
	        builder.Append(fieldName);

            if (top > 0)
            {
                builder.Append(" BETWEEN ");
                builder.Append(skip + 1);
                builder.Append(" AND ");
                builder.Append(top + skip);
            }
            else
            {
                builder.Append(" > ");
                builder.Append(skip);
            }

            builder.Append(" ORDER BY ");
            builder.Append(fieldName);

            SQL.Append(builder);
	    }

        private void AddFetchClause(string orderByClause)
        {
            if (SkipExpression == null)
            {
                AddSimpleTopOrderByClause(orderByClause);
            }
            else
            {
                if (!_allowSkipStatement)
                {
                    throw new DAException("SKIP clause cannot be used in the provided DA SQL statement. One or more select item names are not specified");
                }

                if (String.IsNullOrEmpty(orderByClause))
                {
                    throw new DAException("SKIP clause cannot be used without ORDER BY clause in MS SQL 2008 statement generator");
                }

                // The steps must run in this order: the column goes in at the saved offset before
                // the outer SELECT is prepended at 0, which would shift that offset.
                string rowNumberFieldName = GetUniqueRowNumberFieldName();
                AddRowNumberField(orderByClause, rowNumberFieldName);
                AddOuterSelectDefinition();
                AddOuterSelectConditions(rowNumberFieldName);
            }
        }

	    protected override void StashOutput()
	    {
	        base.StashOutput();
	        _queryNestingLevel++;
	    }

	    protected override void RestoreStashedOutput()
	    {
	        base.RestoreStashedOutput();
	        _queryNestingLevel--;
	    }

		/// <summary>
		/// A nested query writes its TOP straight into its own output; the outermost TOP is kept
		/// for AddFetchClause.
		/// </summary>
		protected override void VisitTop(Expression expression)
		{
            if (_queryNestingLevel > 0)
            {
                SQL.Append(" TOP ");
                VisitExpression(expression);
            }
            else
            {
                TopExpression = expression;
                _topPosition = SQL.Length;
            }
		}

		/// <summary>
		/// If TOP was seen first its offset is kept, so the row number column lands where TOP would
		/// have been.
		/// </summary>
		protected override void VisitSkip(Expression expression)
		{
		    if (_queryNestingLevel > 0)
		    {
                throw new NotSupportedException("SKIP clause is not supported by MS SQL query generator");
		    }

		    SkipExpression = expression;
            _topPosition = _topPosition != -1 ? _topPosition : SQL.Length;
		}

        /// <summary>
        /// Without ORDER BY the fetch clause is added here, for the outermost query only; a SKIP
        /// then throws in AddFetchClause.
        /// </summary>
        protected override void VisitSelect(SelectExpression expression)
        {
            base.VisitSelect(expression);

            if (_queryNestingLevel == 0 && !IsOrderByExpressionPresent)
		    {
		        AddFetchClause(null);
		    }
        }

        /// <summary>
        /// The query is visited first, so its select items, TOP and SKIP are recorded before its
        /// ORDER BY is written.
        /// </summary>
        protected override void VisitOrderBy(OrderByQueryExpression expression)
        {
            IsOrderByExpressionPresent = true;
            Visit(expression.Query);

            bool isOutermost = _queryNestingLevel == 0;
            if (isOutermost)
            {
                // The outermost ORDER BY goes into a fresh buffer, so after the loop SQL holds
                // only that clause.
                StashOutput();
            }
            else
            {
                SQL.Append(" ");
            }

            SQL.Append("ORDER BY ");
            for (int i = 0; i < expression.Items.Count; i ++)
            {
                if (i > 0)
                {
                    SQL.Append(", ");
                }

                VisitSortSpecification(expression.Items[i]);
            }
            
            // Only the stash made above for the outermost query is restored here; nested ORDER BY
            // clauses stay where they were written.
            if (isOutermost)
            {
                // Read before restoring; after restoring, SQL is the main query again.
                string orderByClause = SQL.ToString();
                RestoreStashedOutput();
                AddFetchClause(orderByClause);
            }
        }

	    protected override void VisitAsteriskSelectItem(AsteriskSelectItemElement item)
	    {
	        base.VisitAsteriskSelectItem(item);

            if (_queryNestingLevel== 0)
            {
                _allowSkipStatement = false;
            }
	    }

	    /// <summary>
	    /// Nested items are not recorded, because only outermost columns appear in the outer
	    /// SELECT.
	    /// </summary>
	    protected override void VisitExpressionSelectItem(ExpressionSelectItemElement expression)
		{
            base.VisitExpressionSelectItem(expression);

            if (_queryNestingLevel > 0)
            {
                return;
            }

		    var itemName = expression.Alias;
            if (String.IsNullOrEmpty(itemName)) 
            {
                // With no alias the name is taken from the schema field, else from a plain
                // identifier; any other expression leaves it empty.
                itemName = expression.SchemaField?.Name ?? (expression.Value as IdentifierExpression)?.Identifier;
            }

            if (String.IsNullOrEmpty(itemName))
            {
                _allowSkipStatement = false;
                return;
            }

            _selectItemNames.Add(itemName);
		}

        public MsSql2008QueryGenerator(DatabaseProfile databaseProfile) : base(databaseProfile)
		{
		    _queryNestingLevel = 0;
		    _topPosition = -1;
            _selectItemNames = new List<string>();
            _allowSkipStatement = true;
		}
    }
}
