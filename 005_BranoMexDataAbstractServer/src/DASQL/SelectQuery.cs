/*
 * Wraps a query expression as a SELECT statement; Reconstruct passes straight to Select, so a
 * union or ordered expression is written unchanged.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class SelectQuery : Query {
		
		public override QueryType Type {
			get { return QueryType.Select; }
		}
		
		public override void Reconstruct(SqlQueryBuilder builder) {
			Select.Reconstruct(builder);
		}

		public SelectQuery() {
		}

		public SelectQuery(SourcePosition position) : base(position) {
		}

		public SelectQuery(Tokenizer parser) : base(parser) {
		}
		
		public QueryExpression Select { get; set; }
	}
}
