using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.DASQL
{
 /// <summary>
 /// Request for schema table, specifies table name and also filter out what sql statements you want to use with the table
 /// </summary>
 public class SchemaTableAccessRequest
 {
  private IAbstractConnection _connection;
  private readonly string _tableName;
  private SchemaDataTable _tableSchema;

  public SchemaTableAccessRequest(IAbstractConnection connection, string tableName, SchemaDataTable tableSchema)
  {
   _connection = connection;
   _tableName = tableName;
   _tableSchema = tableSchema;
  }

  /// <summary>
  /// Gets or sets Filter used for filtering out disabled sql statements
  /// </summary>
  public IAbstractConnection Connection
  {
   get
   {
    return _connection;
   }
   set
   {
    _connection = value;
   }
  }

  /// <summary>
  /// Table for which statements will be filtered
  /// </summary>
  public string TableName => _tableName;

  public SchemaDataTable TableSchema
  {
   get
   {
    return _tableSchema;
   }
   set
   {
    _tableSchema = value;
   }
  }
 }
}
