/*
 * Adapts the query generator to MySQL. TOP and SKIP are held back and written as one LIMIT clause
 * at the end of the query, after ORDER BY when there is one. Plus becomes CONCAT(a, b).
 */
namespace BranoMex.DataAbstract.Server.Sql {
	public class QueryGeneratorForMySql : QueryGenerator {
		private Expression fTop;
		private Expression fSkip;
		private bool fIsOrderByExpression = false;

		public QueryGeneratorForMySql(DatabaseProfile aDatabaseProfile) : base(aDatabaseProfile) {
		}

		/// <summary>
		/// MySQL's LIMIT takes the offset first. Skip 10 with top 5 gives " LIMIT 10, 5 ", and top
		/// 5 alone gives " LIMIT 5 ". With skip 10 alone, a fixed literal fills the count slot.
		/// </summary>
		private void AddLimitClause() {
			if (this.fSkip != null || this.fTop != null) {
				this.fOutput.Append(" LIMIT ");
				if (this.fSkip != null) {
					this.VisitExpression(this.fSkip);
					this.fOutput.Append(", ");
					if (this.fTop != null)
						this.VisitExpression(this.fTop);
					else
						this.fOutput.Append("999999999999999");
				}

				else
					this.VisitExpression(this.fTop);
				this.fOutput.Append(' ');
			}
		}

		protected override void VisitOrderBy(OrderByQuery aQuery) {
			// Once this is set, VisitSelect no longer adds LIMIT, so the clause is written only
			// once, after the sort.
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
				this.fOutput.Append("CONCAT(");
				this.VisitExpression(anExpression.Left);
				this.fOutput.Append(", ");
				this.VisitExpression(anExpression.Right);
				this.fOutput.Append(')');
			} else
				base.VisitBinaryExpression(anExpression);
		}
	}
}
