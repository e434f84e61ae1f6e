/*
 * Adapts the shared query generator for SQL Server: a row limit is written inline as TOP followed
 * by its expression, and a skip request throws NotSupportedException instead of producing SQL.
 */
using System;
using System.Linq;
using System.CodeDom.Compiler;

namespace BranoMex.DataAbstract.Server.Sql
{
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  internal class MSSQLQueryGenerator : QueryGenerator
  {

    protected override void VisitTop(Expression expression)
    {
      // The leading space keeps TOP apart from whatever text fOutput already ends with.
      fOutput.Append(" TOP ");
      VisitExpression(expression);
    }

    protected override void VisitSkip(Expression expression)
    {
      throw new NotSupportedException(@"We are sorry, but SKIP clause is not supported by default QueryGeneratorForMSSql yet.");

    }


    public MSSQLQueryGenerator(DatabaseProfile databaseProfile)
      : base(databaseProfile)
    { }

  }
}
