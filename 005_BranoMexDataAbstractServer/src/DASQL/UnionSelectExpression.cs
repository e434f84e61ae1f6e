/*
 * Writes a UNION of two query expressions, with optional ALL and a corresponding element, wrapped
 * in parentheses.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class UnionSelectExpression : QueryExpression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			// The parentheses keep each union grouped when it is nested inside another; Left A and
			// Right B with All set give "(A UNION ALL B)".
			builder.Append("(");
			Left.Reconstruct(builder);
			builder.Append(" UNION");
			if (All) builder.Append(" ALL");
			// The corresponding element is written after a space that follows UNION or UNION ALL.
			if (Corresponding != null) { builder.Append(" "); Corresponding.Reconstruct(builder); }
			builder.Append(" ");
			Right.Reconstruct(builder);
			builder.Append(")");
		}

		public UnionSelectExpression() {
		}

		public UnionSelectExpression(SourcePosition position) : base(position) {
		}

		public UnionSelectExpression(Tokenizer parser) : base(parser) {
		}
		
		public QueryExpression Left {
			get { return _left; }
			set { _left = value; }
		}
		private QueryExpression _left;
		
		public QueryExpression Right {
			get { return _right; }
			set { _right = value; }
		}
		private QueryExpression _right;
		
		/// <summary>
		/// When true, ALL is written right after UNION.
		/// </summary>
		public bool All { get; set; }
		
		public CorrespondingSpecElement Corresponding { get; set; }
	}
}
