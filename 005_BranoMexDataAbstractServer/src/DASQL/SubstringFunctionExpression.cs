/*
 * Writes SUBSTRING(value FROM start FOR length) in standard SQL form; Value and StartPos are
 * always written, Length only when set.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class SubstringFunctionExpression : FunctionExpression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			builder.Append("SUBSTRING(");
			Value.Reconstruct(builder);
			builder.Append(" FROM ");
			StartPos.Reconstruct(builder);
			// With Length null the FOR part is dropped: start 2 and length 3 give "SUBSTRING(x
			// FROM 2 FOR 3)", and no length gives "SUBSTRING(x FROM 2)".
			if (Length != null) {
				builder.Append(" FOR ");
				Length.Reconstruct(builder);
			}
			builder.Append(")");
		}

		public SubstringFunctionExpression() {
		}

		public SubstringFunctionExpression(SourcePosition position)
			: base(position) {
		}
		
		public SubstringFunctionExpression(Tokenizer parser)
			: base(parser) {
		}
		
		public Expression StartPos {
			get { return _startPos; }
			set { _startPos = value; }
		}
		private Expression _startPos;
		
		public Expression Length {
			get { return _length; }
			set { _length = value; }
		}
		private Expression _length;

	}
}
