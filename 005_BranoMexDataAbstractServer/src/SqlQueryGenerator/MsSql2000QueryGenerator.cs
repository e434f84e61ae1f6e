/*
 * Generates SQL for MS SQL 2000: a row limit is written with TOP, and any skip makes generation
 * throw NotSupportedException.
 */
using System;
using BranoMex.DataAbstract.Server.DASQL;

namespace BranoMex.DataAbstract.Server.SqlQueryGenerator
{
	internal class MsSql2000QueryGenerator : QueryGenerator
	{
		public MsSql2000QueryGenerator(DatabaseProfile databaseProfile) : base(databaseProfile)
		{}

		protected override void VisitTop(Expression expression)
		{
			SQL.Append(" TOP ");
			VisitExpression(expression);
		}

		protected override void VisitSkip(Expression expression)
		{
			throw new NotSupportedException("SKIP clause is not supported by MS SQL query generator");
		}
	}
}
