/*
 * Models an INSERT statement and rebuilds its text as INSERT INTO, the table name, an optional
 * parenthesized column list, and then the Value expression, such as a VALUES list or a SELECT.
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.DASQL {
	public class InsertQuery : Query {

		public override QueryType Type {
			get { return QueryType.Insert; }
		}
		
		public override void Reconstruct(SqlQueryBuilder builder) {
			builder.Append("INSERT INTO ");
			TableName.Reconstruct(builder);
			// With no columns the list is left out entirely; columns a and b give "(a, b)".
			if (Columns.Count > 0) {
				builder.Append("(");
				for (int i = 0; i < Columns.Count; i++) {
					if (i > 0) builder.Append(", ");
					Columns[i].Reconstruct(builder);
				}
				builder.Append(")");
			}
			Value.Reconstruct(builder);
		}

		public InsertQuery() {
		}

		public InsertQuery(SourcePosition position) : base(position) {
		}

		public InsertQuery(Tokenizer parser) : base(parser) {
		}
		
		public TableNameElement TableName { get; set; }

		public List<ColumnNameElement> Columns {
			get { return _columns; }
		}
		private readonly List<ColumnNameElement> _columns = new List<ColumnNameElement>();
		
		public SimpleTableExpression Value { get; set; }
	}
}
