/*
 * Writes a VALUES row list in which each ValueListExpression writes its own parenthesized row and
 * rows are joined by commas, so rows (1, 2) and (3, 4) give "VALUES (1, 2), (3, 4)".
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class ValueConstructorExpression : SimpleTableExpression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			builder.Append("VALUES ");
			for (int i = 0; i < Items.Count; i++) {
				if (i > 0) builder.Append(", ");
				Items[i].Reconstruct(builder);
			}
		}

		public ValueConstructorExpression() {
		}

		public ValueConstructorExpression(SourcePosition position)
			: base(position) {
		}
		
		public ValueConstructorExpression(Tokenizer parser)
			: base(parser) {
		}
		
		public List<ValueListExpression> Items {
			get { return _items; }
		}
		private readonly List<ValueListExpression> _items = new List<ValueListExpression>();

	}
}
