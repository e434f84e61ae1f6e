/*
 * Abstract base for the SELECT and VALUES forms, which are the types InsertQuery.Value and
 * SimpleQueryTermExpression.Table accept.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public abstract class SimpleTableExpression : QueryExpression {
		protected SimpleTableExpression() {
		}

		protected SimpleTableExpression(SourcePosition position)
			: base(position) {
		}
		
		protected SimpleTableExpression(Tokenizer parser)
			: base(parser) {
		}
	}
}
