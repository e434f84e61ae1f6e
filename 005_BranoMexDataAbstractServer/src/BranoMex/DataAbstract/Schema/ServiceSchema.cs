namespace BranoMex.DataAbstract.Schema
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.IO;
  using System.Xml;
  using BranoMex.Common.Xml;
  using BranoMex.DataAbstract.Expressions;
  using BranoMex.DataAbstract.Server;

  /// <summary>
  /// The schema a DataAbstractService serves: a Schema that also turns its tables and commands into
  /// database commands on a connection.
  /// </summary>
  public class ServiceSchema : Schema
  {
    public event BeforeExecutingGetDataReaderEventHandler BeforeExecutingGetDataReader;

    public IXmlSerializable Serialization
    {
      get { return this; }
    }

    /// <summary>
    /// The statement of the element for the connection: the one naming the connection, else the
    /// default one, else the first; null (or an error when raiseError) when it has none.
    /// </summary>
    public static SchemaSQLStatement FindSQLStatement(IAbstractConnection connection, SQLSchemaElement element, bool raiseError = true)
    {
      SchemaSQLStatement result = null;
      foreach (SchemaSQLStatement statement in element.Statements)
      {
        // A statement naming the connection wins at once, ignoring case, even when a default
        // statement came earlier.
        if (String.Equals(statement.Connection, connection.Name, StringComparison.OrdinalIgnoreCase))
          return statement;
        // Otherwise the first default statement is kept, else the first statement. Example: for
        // statements A, B (default) and C (default), B is returned.
        if (result == null || (statement.Default && !result.Default))
          result = statement;
      }
      // With raiseError false, an element without statements gives null.
      if (result == null && raiseError)
        throw new DASchemaException("{0} has no SQL statement for connection {1}", element.Name, connection.Name);
      return result;
    }

    /// <summary>
    /// Gives the command one provider parameter per schema parameter, named with the provider's
    /// name symbol.
    /// </summary>
    public static void RecreateCommandParameters(IAbstractConnection connection, IDbCommand command, SchemaParameterCollection parameters)
    {
      // Cleared first, so calling this again on the same command does not duplicate parameters.
      command.Parameters.Clear();
      foreach (SchemaParameter parameter in parameters)
      {
        IDbDataParameter result = command.CreateParameter();
        // Named as the placeholder in the SQL, where a name such as "Order Id" is written Order_Id.
        result.ParameterName = connection.DataProviderInfo.ParameterNameSymbol + BranoMex.SDK.Helpers.StringHelpers.ClearIdentifier(parameter.Name, false);
        Type type = FieldUtils.DataTypeToType(parameter.DataType);
        // An unmapped or object type leaves the provider's own DbType.
        if (type != null && type != typeof(object))
          result.DbType = DbTypeOf(type);
        switch (parameter.Direction)
        {
          case BranoMex.SDK.ParameterDirection.Out: result.Direction = ParameterDirection.Output; break;
          case BranoMex.SDK.ParameterDirection.InOut: result.Direction = ParameterDirection.InputOutput; break;
          case BranoMex.SDK.ParameterDirection.Result: result.Direction = ParameterDirection.ReturnValue; break;
          default: result.Direction = ParameterDirection.Input; break;
        }
        // A size of zero or less leaves the provider's size.
        if (parameter.Size > 0)
          result.Size = parameter.Size;
        // A null schema value is not passed on; the parameter keeps what the provider gave it.
        if (parameter.Value != null)
          connection.SetParameterValue(result, parameter.Value);
        command.Parameters.Add(result);
      }
    }

    private static DbType DbTypeOf(Type type)
    {
      switch (Type.GetTypeCode(type))
      {
        case TypeCode.Boolean: return DbType.Boolean;
        case TypeCode.Byte: return DbType.Byte;
        case TypeCode.SByte: return DbType.SByte;
        case TypeCode.Int16: return DbType.Int16;
        case TypeCode.UInt16: return DbType.UInt16;
        case TypeCode.Int32: return DbType.Int32;
        case TypeCode.UInt32: return DbType.UInt32;
        case TypeCode.Int64: return DbType.Int64;
        case TypeCode.UInt64: return DbType.UInt64;
        case TypeCode.Single: return DbType.Single;
        case TypeCode.Double: return DbType.Double;
        case TypeCode.Decimal: return DbType.Decimal;
        case TypeCode.DateTime: return DbType.DateTime;
        case TypeCode.String: return DbType.String;
      }
      if (type == typeof(Guid))
        return DbType.Guid;
      return type == typeof(byte[]) ? DbType.Binary : DbType.Object;
    }

    private static void SetParameterValues(IAbstractConnection connection, IDbCommand command, string[] names, object[] values)
    {
      // Null names set nothing, and null values give every name a null value. Otherwise values
      // must be at least as long as names.
      for (int i = 0; i < (names?.Length ?? 0); i++)
      {
        // Callers pass bare names; the provider's symbol is added here to match the command's
        // parameter names.
        string name = connection.DataProviderInfo.ParameterNameSymbol + names[i];
        if (!command.Parameters.Contains(name))
          throw new DAException("Unknown parameter {0}", names[i]);
        connection.SetParameterValue((IDataParameter)command.Parameters[name], values?[i]);
      }
    }

    /// <summary>
    /// Opens a reader on the table's statement for the connection, with the client's where clause
    /// (as XML) put in place of the statement's {Where} macro and its constants bound as parameters.
    /// </summary>
    public IDataReader GetDataReader(IAbstractConnection connection, SchemaDataTable table, string[] fieldNames, XmlNode where,
      string[] parameterNames, object[] parameterValues, out SchemaColumnMappingCollection mappings, out IDbCommand command)
    {
      SchemaSQLStatement statement = FindSQLStatement(connection, table);
      mappings = statement.ColumnMappings;
      string sql;
      if (statement.StatementType == StatementType.AutoSQL)
      {
        SchemaParameterCollection keyParameters;
        sql = SqlGenerator.GenerateSelectSQL(connection, table, fieldNames, FieldSelection.AllFields, false, out keyParameters);
      }
      else
        sql = statement.SQL;

      WhereExpression whereExpression = where == null ? null : WhereExpression.FromXmlNode(where);
      if (whereExpression != null)
      {
        // Checked before the constants are typed and SQL is built, so a where naming a field
        // outside the table fails before any SQL exists.
        ValidateDynamicWhere(table, whereExpression);
        new ConstantTyper(table).Type(whereExpression);
      }
      // With no where, an empty string goes in place of the {Where} macro.
      string dynamicWhere = whereExpression == null ? "" : new WhereSQLGenerator(connection).GenerateSql(whereExpression);

      command = connection.NewCommand(sql, CommandType.Text, table.Parameters, dynamicWhere);
      // Must follow NewCommand: a name is accepted only if the command already has that parameter.
      SetParameterValues(connection, command, parameterNames, parameterValues);
      var constants = new List<ConstantExpression>();
      whereExpression?.ExtractAllConstantExpression(constants);
      foreach (ConstantExpression constant in constants)
      {
        IDbDataParameter parameter = command.CreateParameter();
        // The constant's name loses its ":" prefix and takes the provider's symbol, so it matches
        // the placeholder the where SQL wrote.
        parameter.ParameterName = connection.DataProviderInfo.ParameterNameSymbol + SqlParametersParser.RemovePrefix(constant.ParameterName, ":");
        connection.SetParameterValue(parameter, constant.Value);
        command.Parameters.Add(parameter);
      }
      // Runs after the where constants are added, so they are rearranged too.
      connection.RearrangeCommandParameters(command);
      // Handlers see the command fully built, just before it runs.
      BeforeExecutingGetDataReader?.Invoke(this, new BeforeExecutingGetDataReaderEventArgs(command));
      return command.ExecuteReader();
    }

    public IDataReader GetDataReader(IAbstractConnection connection, string tableName, string[] fieldNames, XmlNode where,
      string[] parameterNames, object[] parameterValues, out SchemaColumnMappingCollection mappings, out IDbCommand command)
    {
      return GetDataReader(connection, FindTable(tableName), fieldNames, where, parameterNames, parameterValues, out mappings, out command);
    }

    private SchemaDataTable FindTable(string name)
    {
      SchemaDataTable result = FindDataset(name);
      if (result == null)
        throw new DASchemaException("Table {0} not found in the schema", name);
      return result;
    }

    public IDbCommand NewCommand(IAbstractConnection connection, string commandName)
    {
      string[] sqlParameterNames;
      return NewCommand(connection, commandName, null, null, out sqlParameterNames);
    }

    /// <summary>
    /// The schema command's statement for the connection, with its parameters (given values set);
    /// sqlParameterNames are the names of the command's parameters.
    /// </summary>
    public IDbCommand NewCommand(IAbstractConnection connection, string commandName, string[] parameterNames, object[] parameterValues, out string[] sqlParameterNames)
    {
      SchemaCommand schemaCommand = Commands.FindItem(commandName);
      if (schemaCommand == null)
        throw new DASchemaException("Command {0} not found in the schema", commandName);
      SchemaSQLStatement statement = FindSQLStatement(connection, schemaCommand);
      CommandType type = statement.StatementType == StatementType.StoredProcedure ? CommandType.StoredProcedure : CommandType.Text;
      IDbCommand result = connection.NewCommand(statement.SQL, type, schemaCommand.Parameters, "");
      SetParameterValues(connection, result, parameterNames, parameterValues);
      // These are the schema's plain names in schema order, without the provider's symbol.
      sqlParameterNames = new string[schemaCommand.Parameters.Count];
      for (int i = 0; i < sqlParameterNames.Length; i++)
        sqlParameterNames[i] = schemaCommand.Parameters[i].Name;
      connection.RearrangeCommandParameters(result);
      return result;
    }

    /// <summary>
    /// A where clause may only name fields of the table.
    /// </summary>
    public static void ValidateDynamicWhere(SchemaDataTable table, WhereExpression where)
    {
      var fields = new List<FieldExpression>();
      CollectFields(where, fields);
      foreach (FieldExpression field in fields)
        if (table.Fields.FindItem(field.FieldName) == null)
          throw new DAException("Field {0} is not in table {1}", field.FieldName, table.Name);
    }

    private static void CollectFields(WhereExpression expression, List<FieldExpression> fields)
    {
      new FieldCollector(fields).Collect(expression);
    }

    private class FieldCollector : WhereVisitor
    {
      private readonly List<FieldExpression> fFields;
      public FieldCollector(List<FieldExpression> fields) { fFields = fields; }
      public void Collect(WhereExpression expression) { Visit(expression); }
      protected override WhereExpression VisitField(FieldExpression expression)
      {
        fFields.Add(expression);
        return expression;
      }
    }

    /// <summary>
    /// Gives a text constant compared with a field the field's type (a where written as text, such
    /// as "id='2'", binds 2 as a number; PostgreSQL compares no integer with text).
    /// </summary>
    private class ConstantTyper : WhereVisitor
    {
      private readonly SchemaDataTable fTable;
      public ConstantTyper(SchemaDataTable table) { fTable = table; }
      public void Type(WhereExpression expression) { Visit(expression); }

      protected override WhereExpression VisitBinary(BinaryExpression expression)
      {
        // Both sides are tried, so "id = '2'" and "'2' = id" are typed alike.
        Convert(expression.Left as FieldExpression, expression.Right as ConstantExpression);
        Convert(expression.Right as FieldExpression, expression.Left as ConstantExpression);
        // The base visit descends into the operands, so comparisons nested in AND or OR are typed
        // as well.
        return base.VisitBinary(expression);
      }

      private void Convert(FieldExpression field, ConstantExpression constant)
      {
        SchemaField schemaField = field == null ? null : fTable.Fields.FindItem(field.FieldName);
        // Only a text constant compared with a field of this table is changed.
        if (schemaField == null || !(constant?.Value is string))
          return;
        Type type = FieldUtils.DataTypeToType(schemaField.DataType);
        if (type != null && type != typeof(string) && typeof(IConvertible).IsAssignableFrom(type))
        {
          // Parsed with the invariant culture, so "1.5" reads the same on every server. Text that
          // does not parse, such as "abc" against an integer field, throws here.
          constant.Value = System.Convert.ChangeType(constant.Value, type, System.Globalization.CultureInfo.InvariantCulture);
          constant.Type = schemaField.DataType;
        }
      }
    }

    /// <summary>
    /// Drops what only the server needs (the statements of tables and commands).
    /// </summary>
    public void Reduce()
    {
      foreach (SchemaDataTable table in DataTables)
        table.Reduce();
      // Union and join tables carry statements as well, so they are reduced too.
      foreach (SchemaDataTable table in UnionDataTables)
        table.Reduce();
      foreach (SchemaDataTable table in JoinDataTables)
        table.Reduce();
      foreach (SchemaCommand command in Commands)
        command.Reduce();
    }

    /// <summary>
    /// A copy of the schema; without allowPrivate its private tables and commands are left out.
    /// </summary>
    public ServiceSchema Clone(bool allowPrivate)
    {
      var result = new ServiceSchema();
      // The copy is rebuilt from the saved form, so changing or pruning it leaves this schema as
      // it is.
      using (var stream = new MemoryStream())
      {
        ((IXmlSerializable)this).SaveToStream(stream);
        stream.Position = 0;
        ((IXmlSerializable)result).LoadFromStream(stream);
      }
      if (!allowPrivate)
      {
        // The loop runs over a snapshot list because items are removed from the collection itself.
        foreach (SchemaDataTable table in new List<SchemaDataTable>(result.DataTables))
          if (!table.IsPublic)
            result.DataTables.Remove(table);
        foreach (SchemaCommand command in new List<SchemaCommand>(result.Commands))
          if (!command.IsPublic)
            result.Commands.Remove(command);
      }
      return result;
    }
  }
}
