/*
 * Models a DELETE statement and rebuilds its SQL text as the keyword, then the table name, then
 * the where clause if one is set.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public class DeleteQuery : Query {

		public override QueryType Type {
			get { return QueryType.Delete; }
		}
		
		public override void Reconstruct(SqlQueryBuilder builder) {
			builder.Append("DELETE FROM ");
			TableName.Reconstruct(builder);
			// The where element writes its own keyword.
			if (Condition != null)
				Condition.Reconstruct(builder);
		}

		public DeleteQuery() {
		}

		public DeleteQuery(SourcePosition position) : base(position) {
		}

		public DeleteQuery(Tokenizer parser) : base(parser) {
		}
		
		public TableNameElement TableName { get; set; }

		public WhereClauseElement Condition { get; set; }
	}
}
