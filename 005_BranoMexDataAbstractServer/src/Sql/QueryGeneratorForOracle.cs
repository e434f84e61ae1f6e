namespace BranoMex.DataAbstract.Server.Sql {
	public class QueryGeneratorForOracle : QueryGenerator {
		private Expression fTop;

		private Expression fSkip;

		/// <summary>
		/// Set by VisitOrderBy before the query is written, so the row limit goes around the
		/// sorted rows.
		/// </summary>
		private bool fIsOrderByExpression = false;

		/// <summary>
		/// The row condition VisitWhere leaves for AddRowFilter to test outside the query.
		/// </summary>
		private string fRowFilter;

		/// <summary>
		/// A missing or non-integer expression counts as 0, which turns that bound off.
		/// </summary>
		private int GetIntValue(Expression aVal) {
			if (aVal == null)
				return 0;

			int res;
			if (!int.TryParse(aVal.ToString(), out res))
				return 0;

			return res;
		}

		/// <summary>
		/// Rows are paged with ROWNUM; skip 10, top 5 gives "("Row#" &gt; 10) AND ("Row#" &lt;=
		/// 15)", as the upper bound is top plus skip. ROWNUM counts the rows as they pass the WHERE,
		/// before any ORDER BY, so ROWNUM &gt; 10 is never true: with a skip the rows are numbered
		/// as "Row#" in an inline view, and with a sort the sorted rows are limited, both outside
		/// the query by AddRowFilter.
		/// </summary>
		protected override void VisitWhere(WhereClause anExpression) {
			int startIndex = this.GetIntValue(this.fSkip);
			int cnt = this.GetIntValue(this.fTop) + startIndex;
			string rowNumber = startIndex <= 0 ? "ROWNUM" : "\"Row#\"";
			string so = startIndex <= 0 ? string.Empty : " (" + rowNumber + " > " + startIndex.ToString() + ") ";
			string sc = cnt <= 0 ? string.Empty : " (" + rowNumber + " <= " + cnt.ToString() + ") ";
			string res = (startIndex > 0) && (cnt > 0) ? '(' + so + " AND " + sc + ')' : startIndex <= 0 ? sc : so;
			// Without a skip or a sort the ROWNUM condition is appended as the WHERE clause, or joined to the query's own WHERE clause with AND.
			base.VisitWhere(anExpression);
			if ((startIndex > 0) || this.fIsOrderByExpression) {
				this.fRowFilter = res;
				return;
			}
			if ((anExpression != null) && !string.IsNullOrEmpty(res)) {
				this.fOutput.Append(" AND ");
				this.fOutput.Append(res);
			}
			if ((anExpression == null) && !string.IsNullOrEmpty(res)) {
				this.fOutput.Append(" WHERE ");
				this.fOutput.Append(res);
			}
		}

		private void AddRowFilter(int start) {
			if (string.IsNullOrEmpty(this.fRowFilter))
				return;
			bool numbered = this.GetIntValue(this.fSkip) > 0;
			this.fOutput.Insert(start, numbered ? "SELECT * FROM (SELECT ROWNUM AS \"Row#\", q.* FROM (" : "SELECT * FROM (");
			this.fOutput.Append(numbered ? ") q) WHERE " : ") WHERE ");
			this.fOutput.Append(this.fRowFilter);
		}

		protected override void VisitOrderBy(OrderByQuery aQuery) {
			this.fIsOrderByExpression = true;
			int start = this.fOutput.Length;
			base.VisitOrderBy(aQuery);
			this.AddRowFilter(start);
		}

		protected override void VisitSelect(Select aQuery) {
			int start = this.fOutput.Length;
			base.VisitSelect(aQuery);
			if (!this.fIsOrderByExpression)
				this.AddRowFilter(start);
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
			} else
				base.VisitBinaryExpression(anExpression);
		}

		public QueryGeneratorForOracle(DatabaseProfile aDatabaseProfile) : base(aDatabaseProfile) {
		}
	}
}
