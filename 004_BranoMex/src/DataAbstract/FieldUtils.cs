namespace BranoMex.DataAbstract
{
  using System;
  using System.Data;
  using BranoMex.DataAbstract.Schema;

  /// <summary>
  /// Conversions between schema data types and .NET types.
  /// </summary>
  public static class FieldUtils
  {
    /// <summary>
    /// The .NET type of the values a field of that data type holds in a DataTable.
    /// </summary>
    public static Type DataTypeToType(DataType dataType)
    {
      // Several aliases share one .NET type. Data types not listed, Xml among them, give object.
      switch (dataType)
      {
        case DataType.String: case DataType.Memo: case DataType.FixedChar: case DataType.WideString:
        case DataType.WideMemo: case DataType.FixedWideChar: case DataType.AnsiString: case DataType.AnsiChar:
        case DataType.Char: case DataType.WChar:
          return typeof(string);
        case DataType.DateTime: return typeof(DateTime);
        case DataType.Float: case DataType.Double: return typeof(double);
        case DataType.Currency: case DataType.Decimal: case DataType.BCD: return typeof(decimal);
        case DataType.AutoInc: case DataType.Integer: case DataType.Int32: case DataType.VarInt32: return typeof(int);
        case DataType.LargeInt: case DataType.LargeAutoInc: case DataType.Int64: case DataType.BigInt: return typeof(long);
        case DataType.Boolean: return typeof(bool);
        case DataType.Blob: case DataType.Binary: return typeof(byte[]);
        case DataType.Byte: return typeof(byte);
        case DataType.ShortInt: case DataType.SByte: return typeof(sbyte);
        case DataType.Word: case DataType.UInt16: return typeof(ushort);
        case DataType.SmallInt: case DataType.Int16: case DataType.VarInt16: return typeof(short);
        case DataType.Cardinal: case DataType.UInt32: case DataType.VarUInt32: return typeof(uint);
        case DataType.LargeUInt: case DataType.UInt64: return typeof(ulong);
        case DataType.Guid: return typeof(Guid);
        case DataType.SingleFloat: case DataType.Single: return typeof(float);
        default: return typeof(object);
      }
    }

    /// <summary>
    /// The schema data type for a .NET type; Unknown when there is none. With stripNull a
    /// Nullable&lt;T&gt; is taken as T.
    /// </summary>
    public static DataType TypeToDataType(Type type, bool stripNull)
    {
      // Nullable<T> is unwrapped only when stripNull is set; without it, int? gives Unknown.
      if (stripNull && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
        type = type.GetGenericArguments()[0];
      // Each .NET type maps back to a single data type, so aliases collapse on a round trip: Int32
      // gives int, which gives Integer.
      if (type == typeof(string)) return DataType.WideString;
      if (type == typeof(DateTime)) return DataType.DateTime;
      if (type == typeof(double)) return DataType.Float;
      if (type == typeof(decimal)) return DataType.Decimal;
      if (type == typeof(int)) return DataType.Integer;
      if (type == typeof(long)) return DataType.LargeInt;
      if (type == typeof(bool)) return DataType.Boolean;
      if (type == typeof(byte[])) return DataType.Blob;
      if (type == typeof(byte)) return DataType.Byte;
      if (type == typeof(sbyte)) return DataType.ShortInt;
      if (type == typeof(ushort)) return DataType.Word;
      if (type == typeof(short)) return DataType.SmallInt;
      if (type == typeof(uint)) return DataType.Cardinal;
      if (type == typeof(ulong)) return DataType.LargeUInt;
      if (type == typeof(Guid)) return DataType.Guid;
      if (type == typeof(float)) return DataType.SingleFloat;
      // Any XmlNode subclass, such as XmlDocument or XmlElement, gives Xml, although
      // DataTypeToType turns Xml into object.
      if (typeof(System.Xml.XmlNode).IsAssignableFrom(type)) return DataType.Xml;
      return DataType.Unknown;
    }

    public static bool CanConvertTypeToDataType(Type type, bool stripNull)
    {
      return TypeToDataType(type, stripNull) != DataType.Unknown;
    }

    /// <summary>
    /// Boolean and Guid are not numeric.
    /// </summary>
    public static bool IsNumericType(DataType dataType)
    {
      switch (dataType)
      {
        case DataType.Float: case DataType.Double: case DataType.Currency: case DataType.Decimal: case DataType.BCD:
        case DataType.AutoInc: case DataType.Integer: case DataType.Int32: case DataType.LargeInt: case DataType.LargeAutoInc:
        case DataType.Int64: case DataType.BigInt: case DataType.Byte: case DataType.ShortInt: case DataType.SByte:
        case DataType.Word: case DataType.UInt16: case DataType.SmallInt: case DataType.Int16: case DataType.Cardinal:
        case DataType.UInt32: case DataType.LargeUInt: case DataType.UInt64: case DataType.SingleFloat: case DataType.Single:
        case DataType.VarInt16: case DataType.VarInt32: case DataType.VarUInt32:
          return true;
        default:
          return false;
      }
    }

    public static Type DbTypeToType(DbType dbType)
    {
      switch (dbType)
      {
        case DbType.Binary: return typeof(byte[]);
        case DbType.Boolean: return typeof(bool);
        case DbType.Byte: return typeof(byte);
        case DbType.Currency: case DbType.Decimal: case DbType.VarNumeric: return typeof(decimal);
        // Time gives DateTime, not TimeSpan.
        case DbType.Date: case DbType.DateTime: case DbType.DateTime2: case DbType.Time: return typeof(DateTime);
        case DbType.Double: return typeof(double);
        case DbType.Guid: return typeof(Guid);
        case DbType.Int16: return typeof(short);
        case DbType.Int32: return typeof(int);
        case DbType.Int64: return typeof(long);
        case DbType.SByte: return typeof(sbyte);
        case DbType.Single: return typeof(float);
        case DbType.UInt16: return typeof(ushort);
        case DbType.UInt32: return typeof(uint);
        case DbType.UInt64: return typeof(ulong);
        // Every DbType not listed, including String, AnsiString and Object, gives string.
        default: return typeof(string);
      }
    }
  }

  public static class DataSetUtils
  {
    /// <summary>
    /// Adds or adjusts a column for each field of the schema, sets the primary key from the key
    /// fields and keeps the schema in the table's "Schema" extended property.
    /// </summary>
    public static void ApplyDataTableSchema(DataTable table, SchemaDataTable schema)
    {
      System.Collections.Generic.List<DataColumn> keys = new System.Collections.Generic.List<DataColumn>();
      foreach (SchemaField field in schema.Fields)
      {
        // An existing column keeps its type; only a newly added column takes the type from
        // DataTypeToType.
        DataColumn column = table.Columns[field.Name];
        if (column == null)
          column = table.Columns.Add(field.Name, FieldUtils.DataTypeToType(field.DataType));
        field.AssignToColumn(column);
        if (field.InPrimaryKey)
          keys.Add(column);
      }
      // Key columns follow the schema's field order. With no key fields, the table's existing
      // primary key is left untouched.
      if (keys.Count > 0)
        table.PrimaryKey = keys.ToArray();
      // This replaces any schema stored earlier under the same key.
      table.ExtendedProperties[SchemaConsts.ExtPropertySchemaName] = schema;
    }
  }
}
