/*
 * Writes scalar built-in functions: the case and length functions wrap Value in parentheses, while
 * the current date, time and timestamp kinds are bare keywords.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class SimpleFunctionExpression : FunctionExpression {
		
		public SimpleFunctionExpression(Tokenizer parser)
			: base(parser) {
		}
		
		/// <summary>
		/// Sets Kind after the base constructor runs; the other constructor leaves Kind at its
		/// default value.
		/// </summary>
		public SimpleFunctionExpression(Tokenizer parser, SimpleFunctionKind kind)
			: base(parser) {
			Kind = kind;
		}
			
		public SimpleFunctionKind Kind { get; set; }
		
		public override void Reconstruct(SqlQueryBuilder builder) {
			// Value is read only by the five wrapping kinds, so it may stay unset for the date and
			// time keywords; Upper on name gives "UPPER(name)", and an unlisted kind writes
			// nothing.
			switch (Kind) {
				case SimpleFunctionKind.Lower:
					builder.Append("LOWER(");
					Value.Reconstruct(builder);
					builder.Append(")");
					break;
				case SimpleFunctionKind.Upper:
					builder.Append("UPPER(");
					Value.Reconstruct(builder);
					builder.Append(")");
					break;
				case SimpleFunctionKind.CharLength:
					builder.Append("CHAR_LENGTH(");
					Value.Reconstruct(builder);
					builder.Append(")");
					break;
				case SimpleFunctionKind.BitLength:
					builder.Append("BIT_LENGTH(");
					Value.Reconstruct(builder);
					builder.Append(")");
					break;
				case SimpleFunctionKind.OctetLength:
					builder.Append("OCTET_LENGTH(");
					Value.Reconstruct(builder);
					builder.Append(")");
					break;
				case SimpleFunctionKind.CurrentDate:
					builder.Append("CURRENT_DATE");
					break;
				case SimpleFunctionKind.CurrentTime:
					builder.Append("CURRENT_TIME");
					break;
				case SimpleFunctionKind.CurrentTimestamp:
					builder.Append("CURRENT_TIMESTAMP");
					break;
			}
		}
	}
}
