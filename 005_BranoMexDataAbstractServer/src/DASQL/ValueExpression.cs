/*
 * Writes one SQL keyword literal chosen by Type: NULL, DEFAULT, TRUE, FALSE or UNKNOWN.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class ValueExpression : Expression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			// Each of the five types maps to exactly one keyword; a Type outside them writes
			// nothing, leaving no text in its place.
			switch (Type) {
				case ValueType.Null:
					builder.Append("NULL");
					break;
				case ValueType.Default:
					builder.Append("DEFAULT");
					break;
				case ValueType.True:
					builder.Append("TRUE");
					break;
				case ValueType.False:
					builder.Append("FALSE");
					break;
				case ValueType.Unknown:
					builder.Append("UNKNOWN");
					break;
			}
		}

		public ValueExpression() {
		}

		public ValueExpression(SourcePosition position)
			: base(position) {
		}
		
		public ValueExpression(Tokenizer parser)
			: base(parser) {
		}
		
		public ValueType Type { get; set; }
	}
}
