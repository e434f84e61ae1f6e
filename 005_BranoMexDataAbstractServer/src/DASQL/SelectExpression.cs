/*
 * Models a SELECT and rebuilds its text in a fixed order: TOP, SKIP, qualifier, items, FROM list,
 * then the where, group by and having clauses.
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.DASQL {
	public class SelectExpression : SimpleTableExpression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			builder.Append("SELECT");
			if (Top != null) {
				builder.Append(" TOP ");
				Top.Reconstruct(builder);
			}
			if (Skip != null) {
				builder.Append(" SKIP ");
				Skip.Reconstruct(builder);
			}
			// Only All and Distinct write a qualifier; any other value writes nothing.
			switch (Qualifier) {
				case SelectQualifier.All:
					builder.Append(" ALL");
					break;
				case SelectQualifier.Distinct:
					builder.Append(" DISTINCT");
					break;
			}
			builder.Append(" ");
			// An empty item list is written as "*", so a select with no items selects every
			// column.
			if (Items.Count == 0) builder.Append("*");
			for (int i = 0; i < Items.Count; i++) {
				if (i > 0) builder.Append(", ");
				Items[i].Reconstruct(builder);
			}
			builder.Append(" FROM ");
			// This flag is true until the first plain table reference is written, and it decides
			// whether a comma is needed before the next one.
			bool tablesOnly = true;
			// From is read in two passes: plain references first, separated by commas, then join
			// references in list order without commas, so From [A, J, B] is written as A, B
			// followed by J.
			for (int i = 0; i < From.Count; i++) {
				if (!(From[i] is TableJoinReferenceElement)) {
					if (!tablesOnly) builder.Append(", ");
					From[i].Reconstruct(builder);
					tablesOnly = false;
				}
			}
			for (int i = 0; i < From.Count; i++) {
				if (From[i] is TableJoinReferenceElement) {
					From[i].Reconstruct(builder);
				}
			}

			// The clauses are appended in the order where, group by, having; each element writes
			// its own keyword.
			if (WhereClause != null) WhereClause.Reconstruct(builder);
			if (GroupByClause != null) GroupByClause.Reconstruct(builder);
			if (HavingClause != null) HavingClause.Reconstruct(builder);
		}

		public SelectExpression() {
		}

		public SelectExpression(SourcePosition position) : base(position) {
		}

		public SelectExpression(Tokenizer parser) : base(parser) {
		}
		
		public SelectQualifier Qualifier { get; set; }
		
		public List<SelectItemElement> Items {
			get { return _items; }
		}
		private readonly List<SelectItemElement> _items = new List<SelectItemElement>();
		
		public List<TableReferenceElement> From {
			get { return _from; }
		}
		private readonly List<TableReferenceElement> _from = new List<TableReferenceElement>();
		
		public Expression Top { get; set; }

		public Expression Skip { get; set; }

		public WhereClauseElement WhereClause { get; set; }
		
		public HavingClauseElement HavingClause { get; set; }
		
		public GroupByClauseElement GroupByClause { get; set; }
	}
}
