/*
 * Lets a SELECT or VALUES expression stand where a query expression is expected; Reconstruct
 * writes only the wrapped Table and adds no text of its own.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class SimpleQueryTermExpression : QueryExpression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			Table.Reconstruct(builder);
		}

		public SimpleQueryTermExpression() {
		}

		public SimpleQueryTermExpression(SourcePosition position)
			: base(position) {
		}

		public SimpleQueryTermExpression(Tokenizer parser)
			: base(parser) {
		}
		
		public SimpleTableExpression Table { get; set; }
	}
}
