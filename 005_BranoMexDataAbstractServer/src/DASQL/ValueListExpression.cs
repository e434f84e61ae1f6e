/*
 * Writes a parenthesized, comma-separated list of expressions, as used for rows in VALUES; items 1
 * and 'a' give "(1, 'a')", and an empty list gives "()".
 */
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server.DASQL {
	public sealed class ValueListExpression : Expression {

		public override void Reconstruct(SqlQueryBuilder builder) {
			builder.Append("(");
			for (int i = 0; i < Items.Count; i++) {
				if (i > 0) builder.Append(", ");
				Items[i].Reconstruct(builder);
			}
			builder.Append(")");
		}

		public ValueListExpression() {
		}

		public ValueListExpression(SourcePosition position)
			: base(position) {
		}
		
		public ValueListExpression(Tokenizer parser)
			: base(parser) {
		}
		
		public List<Expression> Items {
			get { return _items; }
		}
		private readonly List<Expression> _items = new List<Expression>();
	}
}
