namespace BranoMex.DataAbstract.Server.Sql {
	public class QueryGeneratorForOracle : QueryGenerator {
		private Expression fTop;

		private Expression fSkip;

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
		/// Rows are paged with ROWNUM; skip 10, top 5 gives "(ROWNUM &gt; 10) AND (ROWNUM &lt;=
		/// 15)", as the upper bound is top plus skip.
		/// </summary>
		protected override void VisitWhere(WhereClause anExpression) {
			int startIndex = this.GetIntValue(this.fSkip);
			int cnt = this.GetIntValue(this.fTop) + startIndex;
			string so = startIndex <= 0 ? string.Empty : " (ROWNUM > " + startIndex.ToString() + ") ";
			string sc = cnt <= 0 ? string.Empty : " (ROWNUM <= " + cnt.ToString() + ") ";
			string res = (startIndex > 0) && (cnt > 0) ? '(' + so + " AND " + sc + ')' : startIndex <= 0 ? sc : so;
			// The ROWNUM condition is appended as the WHERE clause, or joined to the query's own WHERE clause with AND.
			base.VisitWhere(anExpression);
			if ((anExpression != null) && !string.IsNullOrEmpty(res)) {
				this.fOutput.Append(" AND ");
				this.fOutput.Append(res);
			}
			if ((anExpression == null) && !string.IsNullOrEmpty(res)) {
				this.fOutput.Append(" WHERE ");
				this.fOutput.Append(res);
			}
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
