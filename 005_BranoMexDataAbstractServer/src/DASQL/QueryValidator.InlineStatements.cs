/*
 * Resolves the SQL statement a table reference will use, and holds the validator's shared state:
 * the schema, the private-access flag, the event source, the alias counter, the tables visible to
 * the current query and a stack of filter lists. A plain table gets one statement, after an access
 * event has had the chance to swap the connection or the table schema. A union table gets a
 * combined statement built from each source table's plain statement.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
 using System.Collections.Generic;
 using System.Data.Common;
 using BranoMex.Common;
 using BranoMex.DataAbstract.Schema;

 public partial class QueryValidator : QueryExpressionVisitor
 {
  private readonly ServiceSchema _schema;
  private readonly bool _allowPrivateAccess;
  private readonly IDataAbstractServiceQueryValidatorEvents _eventsSource;
  /// <summary>
  /// Set to zero only here, so generated aliases stay unique across subqueries and both sides of a
  /// union.
  /// </summary>
  private int _aliasCounter;
  private IList<TableReferenceElement> _tables;
  private Stack<List<string>> _dynamicWhereStack;

  public QueryValidator(ServiceSchema schema, bool allowPrivateAccess, IAbstractConnection connection, IDataAbstractServiceQueryValidatorEvents eventsSource)
  {
   _schema = schema;
   _allowPrivateAccess = allowPrivateAccess;
   _eventsSource = eventsSource;
   Connection = connection;
   _aliasCounter = 0;
   _tables = new List<TableReferenceElement>();
   _dynamicWhereStack = new Stack<List<string>>();
  }

  public IAbstractConnection Connection { get; private set; }
  /// <summary>
  /// Get an inline SQL statement. If stored procedures are used 'fake' sql statements will be created.
  /// </summary>
  /// <param name="table">The table.</param>
  /// <returns>SqlStatement.</returns>
  private ISqlStatement GetInlineStatement(SchemaDataTable table)
  {
   SchemaTableAccessRequest request = new SchemaTableAccessRequest(Connection, table.Name, table);
   // Handlers may replace the request's Connection and TableSchema; both are read back below.
   _eventsSource?.RaiseValidateSchemaTableAccessEvent(request);

   // Stored on the validator, so a connection chosen here also applies to every later table it
   // resolves.
   Connection = request.Connection;
   table = request.TableSchema;

   if (Connection != null)
   {
    return new PlainTableSqlStatement(ServiceSchema.FindSQLStatement(Connection, table));
   }
   // Without a connection the first defined statement is used; null makes the caller throw.
   if (table.Statements.Count > 0)
   {
    return new PlainTableSqlStatement(table.Statements[0]);
   }

   return null;
  }
  /// <summary>
  /// Get an inline SQL statement for an union table.
  /// </summary>
  /// <param name="table">The table.</param>
  /// <returns>SqlStatement.</returns>
  private ISqlStatement GetInlineUnionStatement(SchemaUnionDataTable table)
  {
   // Validate
   if (table.SourceTables.Count == 0)
    throw new DASchemaException("Schema Union Table {0} has no Source Tables defined", table.Name);

   var statement = new UnionTableSqlStatement(table.Name, table.Fields);

   // Fill the source tables
   if (table.SourceTables != null)
   {
    foreach (SchemaUnionSourceTable sourceTable in table.SourceTables)
    {
     // Each source is resolved by name through the schema and goes through GetInlineStatement, so
     // the access event fires for each source too.
     SchemaDataTable sourceTableObj = _schema.FindDataset(sourceTable.Name);
     if (sourceTableObj == null)
      throw new DASchemaException("Union Table source not found ({0})", sourceTable.Name);

     statement.AddSourceTableStatement(GetInlineStatement(sourceTableObj), sourceTable.ColumnMappings);
    }
   }

   return statement;
  }

 }
}
