/*
 * Adapts the query generator to SQLite. TOP and SKIP are held back and written as one LIMIT/OFFSET
 * clause at the end of the query, after ORDER BY when there is one. Plus becomes (a || b).
 */
namespace BranoMex.DataAbstract.Server.Sql {
	public class QueryGeneratorForSQLite : QueryGenerator {
		private Expression fTop;
		private Expression fSkip;
		private bool fIsOrderByExpression = false;

		public QueryGeneratorForSQLite(DatabaseProfile aDatabaseProfile) : base(aDatabaseProfile) {
		}

		/// <summary>
		/// SQLite accepts OFFSET only after LIMIT, so with skip 10 and no top, a fixed literal
		/// fills the count: " LIMIT 999999999999999 OFFSET 10 ". Top 5 alone gives " LIMIT 5 ".
		/// </summary>
		private void AddLimitClause() {
			if (this.fSkip != null || this.fTop != null) {
				this.fOutput.Append(" LIMIT ");
				if (this.fTop != null)
					this.VisitExpression(this.fTop);
				else
					this.fOutput.Append("999999999999999");
				if (this.fSkip != null) {
					this.fOutput.Append(" OFFSET ");
					this.VisitExpression(this.fSkip);
				}
				this.fOutput.Append(' ');
			}
		}

		protected override void VisitBinaryExpression(BinaryExpression anExpression) {
			if (anExpression.Operator == BinaryOperator.Plus) {
				this.fOutput.Append('(');
				this.VisitExpression(anExpression.Left);
				this.fOutput.Append(" || ");
				this.VisitExpression(anExpression.Right);
				this.fOutput.Append(')');
			} else
				base.VisitBinaryExpression(anExpression);
		}

		protected override void VisitOrderBy(OrderByQuery aQuery) {
			// Once this is set, VisitSelect skips its own call, so LIMIT follows the sort and is
			// written only once.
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
	}
}
