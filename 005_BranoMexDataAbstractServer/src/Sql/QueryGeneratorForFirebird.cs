/*
 * Adapts the query generator to Firebird syntax. A row limit is written as FIRST n and a skip as
 * SKIP n, each at the point where the base visitor asks for it. A Plus expression becomes string
 * concatenation, so a + b is written (a || b), and other operators go to the base.
 */
namespace BranoMex.DataAbstract.Server.Sql {
	public class QueryGeneratorForFirebird : QueryGenerator {
		public QueryGeneratorForFirebird(DatabaseProfile aDatabaseProfile) : base(aDatabaseProfile) {
		}

		protected override void VisitTop(Expression anExpression) {
			this.fOutput.Append(" FIRST ");
			this.VisitExpression(anExpression);
		}

		protected override void VisitSkip(Expression anExpression) {
			this.fOutput.Append(" SKIP ");
			this.VisitExpression(anExpression);
		}

		protected override void VisitBinaryExpression(BinaryExpression anExpression) {
			if (anExpression.Operator == BinaryOperator.Plus) {
				this.fOutput.Append('(');
				this.VisitExpression(anExpression.Left);
				this.fOutput.Append(" || ");
				this.VisitExpression(anExpression.Right);
				this.fOutput.Append(')');
			} else
				base.VisitBinaryExpression(anExpression);
		}
	}
}
