/*
 * Writes a TRIM call with an optional LEADING, TRAILING or BOTH keyword, an optional trim
 * character, and then the trimmed Value inside the parentheses.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class TrimFunctionExpression : FunctionExpression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			builder.Append("TRIM(");
			switch (Kind) {
				case TrimKind.Leading:
					builder.Append("LEADING ");
					break;
				case TrimKind.Trailing:
					builder.Append("TRAILING ");
					break;
				case TrimKind.Both:
					builder.Append("BOTH ");
					break;
			}
			// The reconstructed Char text is placed in double quotes and followed by FROM; Kind
			// Both with Char text c on v gives TRIM(BOTH "c" FROM v).
			if (Char != null) {
				builder.Append("\"");
				Char.Reconstruct(builder);
				builder.Append("\" FROM ");
			}
			Value.Reconstruct(builder);
			builder.Append(")");
		}

		public TrimFunctionExpression() {
		}

		public TrimFunctionExpression(SourcePosition position) : base(position) {
		}

		public TrimFunctionExpression(Tokenizer parser) : base(parser) {
		}
		
		public Expression Char { get; set; }

		public TrimKind Kind { get; set; }
	}
}
