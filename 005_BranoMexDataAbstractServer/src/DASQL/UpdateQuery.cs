/*
 * Models an UPDATE statement and rebuilds it as the table name, then SET with the assignments
 * separated by commas, then the where clause when one is set.
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.DASQL {
	public class UpdateQuery : Query {
		
		public override QueryType Type {
			get { return QueryType.Update; }
		}
		
		public override void Reconstruct(SqlQueryBuilder builder) {
			builder.Append("UPDATE ");
			TableName.Reconstruct(builder);
			builder.Append(" SET ");
			for (int i = 0; i < SetClause.Count; i++) {
				if (i > 0) builder.Append(", ");
				SetClause[i].Reconstruct(builder);
			}
			// The where element writes its own keyword; with no Condition the statement is written
			// with no where clause.
			if (Condition != null) Condition.Reconstruct(builder);
		}

		public UpdateQuery() {
		}

		public UpdateQuery(SourcePosition position) : base(position) {
		}

		public UpdateQuery(Tokenizer parser) : base(parser) {
		}
		
		public TableNameElement TableName { get; set; }

		private List<SetClauseElement> _setClause = new List<SetClauseElement>();

		public List<SetClauseElement> SetClause {
			get { return _setClause; }
		}

		public WhereClauseElement Condition { get; set; }
	}
}
