/*
 * Writes a string literal in single quotes, doubling each embedded quote, so it's becomes 'it''s';
 * a null Value throws on Replace.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class StringExpression : Expression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			builder.Append("\'" + Value.Replace("\'", "\'\'") + "\'");
		}

		public StringExpression() {
		}

		public StringExpression(SourcePosition position)
			: base(position) {
		}
		
		public StringExpression(Tokenizer parser)
			: base(parser) {
		}
		
		public string Value { get; set; }
	}
}
