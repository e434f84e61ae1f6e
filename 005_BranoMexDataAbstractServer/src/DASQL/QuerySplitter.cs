/*
 * Wraps a parsed query in a SelectAction and checks whether a query needs more than one action.
 * QuerySplitter's hooks stop at the top-level query, so one action wraps the whole tree.
 * QuerySplitChecker walks every table name and tracks tables whose SQL statement for the
 * connection is AutoSQL.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
  
  using System;
  using BranoMex.DataAbstract.Expressions;
  using BranoMex.DataAbstract.Schema;

  internal sealed class QuerySplitChecker: QueryExpressionVisitor {
    bool fNewActionRequired;
    bool fIsFirst;
    readonly IAbstractConnection fConnection;

    internal QuerySplitChecker(IAbstractConnection connection) {
      fNewActionRequired = false;
      fIsFirst = true;
      fConnection = connection;
    }

    /// <summary>
    /// Once set, the flag stays set and later tables are skipped. The first AutoSQL table is
    /// tolerated: with A and B both AutoSQL, A leaves the flag false and B sets it true.
    /// </summary>
    protected override void VisitTableNameReference(TableNameReferenceElement tableName) {
      if (fNewActionRequired)
        return;

      fNewActionRequired = IsNewActionRequired(tableName.SchemaTable, fConnection);

      if (fNewActionRequired && fIsFirst) {
        fNewActionRequired = false;
        fIsFirst = false;
      }
    }

    public IAbstractConnection Connection {
      get { return fConnection; }
    }

    /// <summary>
    /// The fields are not reset, so a second call on the same instance continues from the previous
    /// state.
    /// </summary>
    public bool IsNewActionRequired(QueryExpression query) {
      Visit(query);
      return fNewActionRequired;
    }

    /// <summary>
    /// With a connection, a statement matching it must exist; without one, the first statement is
    /// used. In both cases a table with no statements throws DAException.
    /// </summary>
    public static bool IsNewActionRequired(SchemaDataTable tableSchema, IAbstractConnection connection) {
      if (tableSchema.Statements.Count == 0)
        throw new DAException("No SQL statements are defined for Schema table {0}", tableSchema.Name);

      SchemaSQLStatement statement;
      if (connection != null) {
        statement = ServiceSchema.FindSQLStatement(connection, tableSchema);

        if (statement == null)
          throw new DAException("SQL statement not found for table {0} and connection {1}", tableSchema.Name, connection.Name);

      } else {
        statement = tableSchema.Statements[0];
      }

      return statement.StatementType == StatementType.AutoSQL;
    }
  }

  public class QuerySplitter: QueryExpressionVisitor {
    SelectAction fAction;
    readonly IAbstractConnection fConnection;

    protected override void VisitSelect(SelectExpression query) {
      fAction = new SelectAction(query);
    }

    protected override void VisitOrderBy(OrderByQueryExpression query) {
      fAction = new SelectAction(query);
    }

    protected override void VisitUnion(UnionSelectExpression query) {
      fAction = new SelectAction(query);
    }

    public QuerySplitter(IAbstractConnection connection) {
      fConnection = connection;
    }

    public IAbstractConnection Connection {
      get { return fConnection; }
    }

    public SelectAction Split(QueryExpression query) {
      Visit(query);
      return fAction;
    }

    public static void Split(SelectRequest request, IAbstractConnection connection) {
      var splitter = new QuerySplitter(connection);
      request.Action = splitter.Split(request.Source);
    }
  }
}
