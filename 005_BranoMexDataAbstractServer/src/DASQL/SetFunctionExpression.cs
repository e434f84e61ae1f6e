/*
 * Writes an aggregate call such as COUNT or SUM: Kind chooses the function name and an optional
 * DISTINCT or ALL quantifier, then the argument or an asterisk follows, closed by a parenthesis.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class SetFunctionExpression : FunctionExpression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			// Each kind writes the opening name with its parenthesis and quantifier; SumDistinct
			// on column x, for example, yields "SUM(DISTINCT x)", and a kind outside these cases
			// writes no opening at all.
			switch (Kind) {
				case SetFunctionKind.Count:
					builder.Append("COUNT(");
					break;
				case SetFunctionKind.Avg:
					builder.Append("AVG(");
					break;
				case SetFunctionKind.Max:
					builder.Append("MAX(");
					break;
				case SetFunctionKind.Min:
					builder.Append("MIN(");
					break;
				case SetFunctionKind.Sum:
					builder.Append("SUM(");
					break;
				case SetFunctionKind.CountDistinct:
					builder.Append("COUNT(DISTINCT ");
					break;
				case SetFunctionKind.AvgDistinct:
					builder.Append("AVG(DISTINCT ");
					break;
				case SetFunctionKind.MaxDistinct:
					builder.Append("MAX(DISTINCT ");
					break;
				case SetFunctionKind.MinDistinct:
					builder.Append("MIN(DISTINCT ");
					break;
				case SetFunctionKind.SumDistinct:
					builder.Append("SUM(DISTINCT ");
					break;
				case SetFunctionKind.CountAll:
					builder.Append("COUNT(ALL ");
					break;
				case SetFunctionKind.AvgAll:
					builder.Append("AVG(ALL ");
					break;
				case SetFunctionKind.MaxAll:
					builder.Append("MAX(ALL ");
					break;
				case SetFunctionKind.MinAll:
					builder.Append("MIN(ALL ");
					break;
				case SetFunctionKind.SumAll:
					builder.Append("SUM(ALL ");
					break;
			}
			// AsteriskValue takes precedence, so Value is read only when it is false; CountAll
			// with an asterisk gives "COUNT(ALL *)".
			if (AsteriskValue)
				builder.Append("*");
			else
				Value.Reconstruct(builder);
			builder.Append(")");
		}

		public SetFunctionExpression() {
		}

		public SetFunctionExpression(SourcePosition position)
			: base(position) {
		}
		
		public SetFunctionExpression(Tokenizer parser)
			: base(parser) {
		}
		
		public SetFunctionKind Kind { get; set; }
		
		public bool AsteriskValue { get; set; }
		
		public bool HasOverClause { get; set; }
	}
}
