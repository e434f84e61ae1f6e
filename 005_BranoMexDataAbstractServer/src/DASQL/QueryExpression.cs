/*
 * Common base of the select, union, ordered and VALUES expressions; it only forwards constructors
 * to Expression.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public abstract class QueryExpression : Expression {
		protected QueryExpression() {
		}

		protected QueryExpression(SourcePosition position) : base(position) {
		}
		
		protected QueryExpression(Tokenizer parser) : base(parser) {
		}
	}
}
