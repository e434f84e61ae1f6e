/*
 * Adapts the query generator to PostgreSQL. TOP and SKIP are held back and written as LIMIT and
 * OFFSET at the end of the query, after ORDER BY when there is one. Plus becomes (a || b). A
 * comparison between a boolean field and a number is rewritten to compare against TRUE or FALSE,
 * and any other binary expression goes to the base.
 */
namespace BranoMex.DataAbstract.Server.Sql {
	public class QueryGeneratorForPgSql : QueryGenerator {
		private Expression fTop;

		private Expression fSkip;

		/// <summary>
		/// Returns false and writes nothing unless one side is an identifier for a boolean field
		/// and the other a number; the left side is tried first. Active = 1 gives (Active = TRUE),
		/// and Active &lt;&gt; 0 gives (Active &lt;&gt; FALSE); any positive number counts as TRUE.
		/// </summary>
		private bool ReplaceComparisonBooleanFields(BinaryExpression anExpression) {
			bool result = false;

			IdentifierExpression idExpr = anExpression.Left as IdentifierExpression;
			NumberExpression num = default;
			if (idExpr != null && this.HelperFieldHasBooleanType(idExpr))
				num = anExpression.Right as NumberExpression;
			else {
				idExpr = anExpression.Right as IdentifierExpression;
				if (idExpr != null && this.HelperFieldHasBooleanType(idExpr))
					num = anExpression.Left as NumberExpression;
			}

			if ((num == null) || (idExpr == null))
				return false;

			this.fOutput.Append('(');
			this.VisitExpression(idExpr);
			switch (anExpression.Operator) {
				case BinaryOperator.Equals:
				this.fOutput.Append(" = ");
				break;

				case BinaryOperator.NotEquals:
				this.fOutput.Append(" <> ");
				break;
			}
			if (num.Value > 0)
				this.fOutput.Append("TRUE");
			else
				this.fOutput.Append("FALSE");
			this.fOutput.Append(')');
			return true;
		}

		/// <summary>
		/// Top 5 with skip 10 gives " LIMIT 5 OFFSET 10 "; either part is left out when its
		/// expression is null.
		/// </summary>
		private void AddLimitClause() {
			if (this.fSkip != null || this.fTop != null) {
				if (this.fTop != null) {
					this.fOutput.Append(" LIMIT ");
					this.VisitExpression(this.fTop);
				}
				if (this.fSkip != null) {
					this.fOutput.Append(" OFFSET ");
					this.VisitExpression(this.fSkip);
				}
				this.fOutput.Append(' ');
			}
		}

		protected override void VisitOrderBy(OrderByQuery aQuery) {
			// Once this is set, VisitSelect skips its own call, so the clause follows the sort and
			// is written only once.
			this.fIsOrderByExpression = true;
			base.VisitOrderBy(aQuery);
			this.AddLimitClause();
		}

		protected override void VisitSelect(Select aQuery) {
			base.VisitSelect(aQuery);
			if (!this.fIsOrderByExpression)
				this.AddLimitClause();
		}

		protected override void VisitTop(Expression anExpression) {
			this.fTop = anExpression;
		}

		protected override void VisitSkip(Expression anExpression) {
			this.fSkip = anExpression;
		}

		protected override void VisitBinaryExpression(BinaryExpression anExpression) {
			if (anExpression.Operator == BinaryOperator.Plus) {
				this.fOutput.Append('(');
				this.VisitExpression(anExpression.Left);
				this.fOutput.Append(" || ");
				this.VisitExpression(anExpression.Right);
				this.fOutput.Append(')');
			} else if (!this.ReplaceComparisonBooleanFields(anExpression))
				base.VisitBinaryExpression(anExpression);
		}

		public QueryGeneratorForPgSql(DatabaseProfile aDatabaseProfile) : base(aDatabaseProfile) {
		}

		private bool fIsOrderByExpression = false;
	}
}
