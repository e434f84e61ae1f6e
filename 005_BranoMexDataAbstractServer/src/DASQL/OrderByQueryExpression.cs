/*
 * Wraps another query expression with a sort order: Reconstruct writes the inner Query first, then
 * ORDER BY and the sort items separated by commas.
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.DASQL {
	public class OrderByQueryExpression : QueryExpression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			
			Query.Reconstruct(builder);
			builder.Append(" ORDER BY ");
			for (int i = 0; i < Items.Count; i++) {
				if (i > 0) builder.Append(", ");
				Items[i].Reconstruct(builder);
			}
		}

		public OrderByQueryExpression() {
		}

		public OrderByQueryExpression(SourcePosition position)
			: base(position) {
		}

		public OrderByQueryExpression(Tokenizer parser)
			: base(parser) {
		}
		
		public List<SortSpecificationElement> Items {
			get { return _items; }
		}
		/// <summary>
		/// The list is created once and never replaced; callers add sort items through Items, and
		/// their order is the written order.
		/// </summary>
		private readonly List<SortSpecificationElement> _items = new List<SortSpecificationElement>();

		public QueryExpression Query { get; set; }
	}
}
