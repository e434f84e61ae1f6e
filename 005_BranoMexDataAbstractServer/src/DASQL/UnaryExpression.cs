/*
 * Writes a one-operand expression; the first switch places prefix operators before Value, and the
 * second places the null tests after it.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class UnaryExpression : Expression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			switch (Operator) {
				case UnaryOperator.Plus:
					builder.Append("+ ");
					break;
				case UnaryOperator.Minus:
					builder.Append("- ");
					break;
				case UnaryOperator.Exists:
					builder.Append("EXISTS ");
					break;
				case UnaryOperator.Unique:
					builder.Append("UNIQUE ");
					break;
				case UnaryOperator.Not:
					builder.Append("NOT ");
					break;
			}
			Value.Reconstruct(builder);
			// Each operator appears in only one switch, so it writes one keyword; Minus on 5 gives
			// "- 5" and IsNull on c gives "c IS NULL".
			switch (Operator) {
				case UnaryOperator.IsNotNull:
					builder.Append(" IS NOT NULL");
					break;
				case UnaryOperator.IsNull:
					builder.Append(" IS NULL");
					break;
			}
		}

		public UnaryExpression() {
		}

		public UnaryExpression(SourcePosition position)
			: base(position) {
		}
		
		public UnaryExpression(Tokenizer parser)
			: base(parser) {
		}

		public Expression Value { get; set; }
		
		public UnaryOperator Operator { get; set; }
	}
}
