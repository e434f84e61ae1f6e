/*
 * Writes a named query parameter as a colon followed by its identifier, so Identifier "id" becomes
 * ":id"; the identifier is written unchanged.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class ParameterExpression : Expression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			builder.Append(":");
			builder.Append(Identifier);
		}

		public ParameterExpression() {
		}

		public ParameterExpression(SourcePosition position)
			: base(position) {
		}
		
		public ParameterExpression(Tokenizer parser)
			: base(parser) {
		}
		
		public string Identifier { get; set; }
	}
}
