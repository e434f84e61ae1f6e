/*
 * Adapts the query generator to MSSQL: a row limit is written as TOP n where the base visitor asks
 * for it, while any skip throws NotSupportedException.
 */
namespace BranoMex.DataAbstract.Server.Sql {
	public class QueryGeneratorForMSSql : QueryGenerator {
		public QueryGeneratorForMSSql(DatabaseProfile aDatabaseProfile) : base(aDatabaseProfile) {
		}

		protected override void VisitTop(Expression anExpression) {
			this.fOutput.Append(" TOP ");
			this.VisitExpression(anExpression);
		}

		protected override void VisitSkip(Expression anExpression) {
			throw new System.NotSupportedException("We are sorry, but SKIP clause is not supported by default QueryGeneratorForMSSql yet.");
		}
	}
}
