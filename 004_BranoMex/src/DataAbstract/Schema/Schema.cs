namespace BranoMex.DataAbstract.Schema
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Data;
  using BranoMex.Common;
  using BranoMex.Common.Collections;
  using BranoMex.Common.Xml;

  /// <summary>
  /// Field and parameter data types. The numbers are written to data packets as one byte, so they
  /// must not change.
  /// </summary>
  public enum DataType
  {
    /// <summary>
    /// Values are implicit, counted from Unknown = 0, so String is 1, Guid is 20 and IntPtr is 46.
    /// Add new names only at the end, because inserting or reordering shifts every following
    /// number. The 47 members fit in the one byte with room to spare.
    /// </summary>
    Unknown, String, DateTime, Float, Currency, AutoInc, Integer, LargeInt, Boolean, Memo, Blob,
    WideString, WideMemo, LargeAutoInc, Byte, ShortInt, Word, SmallInt, Cardinal, LargeUInt, Guid,
    Xml, Decimal, SingleFloat, FixedChar, FixedWideChar,
    Char, WChar, AnsiChar, AnsiString, Double, Single, Int16, Int32, Int64, UInt16, UInt32, UInt64,
    SByte, BigInt, Binary, Object, VarInt16, VarInt32, VarUInt32, BCD, IntPtr
  }

  /// <summary>
  /// A named part of a schema that can copy itself.
  /// </summary>
  public class SchemaElement : CloneableNamedObject
  {
    public SchemaElement() { }
    public SchemaElement(string name, INameChangeNotification notification = null) : base(name, notification) { }

    private string fDescription;
    public string Description
    {
      get { return fDescription; }
      set { fDescription = value; }
    }

    /// <summary>
    /// The copy takes the name and description but not the index. A cloned field reads -1 until a
    /// collection adds it.
    /// </summary>
    protected override void CloneFrom(object aSource)
    {
      base.CloneFrom(aSource);
      fDescription = ((SchemaElement)aSource).fDescription;
    }

    public override object Clone()
    {
      // Creates an instance of the runtime type, and the true argument lets a non-public
      // parameterless constructor be used. A subclass therefore only needs to override CloneFrom,
      // and it must call base first so fields from every level are copied.
      SchemaElement result = (SchemaElement)Activator.CreateInstance(GetType(), true);
      result.CloneFrom(this);
      return result;
    }
  }

  /// <summary>
  /// A named list of schema elements.
  /// </summary>
  public class NamedSchemaCollection<T> : NamedObjectCollection<T> where T : class, INamedObject
  {
    public NamedSchemaCollection() { }
    public NamedSchemaCollection(bool caseInsensitive) : base(caseInsensitive) { }
  }

  /// <summary>
  /// Script of business rules, in the language named by ScriptLanguageStr.
  /// </summary>
  [Xml("Type", "TDABusinessRuleScript")]
  public class SchemaBusinessRuleScript : SchemaElement
  {
    public SchemaBusinessRuleScript() { }
    public SchemaBusinessRuleScript(string name, INameChangeNotification notification = null) : base(name, notification) { }

    private string fScript;
    public string Script
    {
      get { return fScript; }
      set { fScript = value; }
    }

    private string fScriptLanguageStr;
    public string ScriptLanguageStr
    {
      get { return fScriptLanguageStr; }
      set { fScriptLanguageStr = value; }
    }

    /// <summary>
    /// This makes the protected copy public so an owner can copy into an instance it keeps in a
    /// readonly field, where Clone would produce a different object.
    /// </summary>
    public void CloneFrom(SchemaBusinessRuleScript source)
    {
      CloneFrom((object)source);
    }

    protected override void CloneFrom(object aSource)
    {
      base.CloneFrom(aSource);
      SchemaBusinessRuleScript source = (SchemaBusinessRuleScript)aSource;
      fScript = source.fScript;
      fScriptLanguageStr = source.fScriptLanguageStr;
    }
  }

  #region Fields
  [Xml("Type", "TDAField")]
  public class SchemaField : SchemaElement
  {
    public SchemaField() { }

    public SchemaField(string name, INameChangeNotification notification = null) : base(name, notification) { }

    /// <summary>
    /// Size defaults to 0 and BlobType to Unknown.
    /// </summary>
    public SchemaField(string name, DataType dataType) : this(name, dataType, 0, BlobType.Unknown) { }

    public SchemaField(string name, DataType dataType, int size) : this(name, dataType, size, BlobType.Unknown) { }

    public SchemaField(string name, DataType dataType, int size, BlobType blobType) : base(name, null)
    {
      fDataType = dataType;
      fSize = size;
      fBlobType = blobType;
    }

    private DataType fDataType;
    private int fSize, fDecimalPrecision, fDecimalScale;
    private bool fInPrimaryKey, fLogChanges = true, fServerAutoRefresh, fReadOnly, fRequired, fCalculated, fServerCalculated;
    private BlobType fBlobType;
    private string fGeneratorName, fDisplayLabel, fDefaultValue, fDictionaryEntry;
    private AlignmentType fAlignment;
    /// <summary>
    /// Written only by SchemaFieldCollection, which keeps it equal to the field's position.
    /// </summary>
    internal int fIndex = -1;

    public DataType DataType { get { return fDataType; } set { fDataType = value; } }
    public int Size { get { return fSize; } set { fSize = value; } }
    public int DecimalPrecision { get { return fDecimalPrecision; } set { fDecimalPrecision = value; } }
    public int DecimalScale { get { return fDecimalScale; } set { fDecimalScale = value; } }
    public bool InPrimaryKey { get { return fInPrimaryKey; } set { fInPrimaryKey = value; } }
    /// <summary>
    /// The attribute must match the true initializer of fLogChanges, or a default value would be
    /// treated as a changed one.
    /// </summary>
    [DefaultValue(true)]
    public bool LogChanges { get { return fLogChanges; } set { fLogChanges = value; } }
    public bool ServerAutoRefresh { get { return fServerAutoRefresh; } set { fServerAutoRefresh = value; } }
    public bool ReadOnly { get { return fReadOnly; } set { fReadOnly = value; } }
    public bool Required { get { return fRequired; } set { fRequired = value; } }
    public bool Calculated { get { return fCalculated; } set { fCalculated = value; } }
    public bool ServerCalculated { get { return fServerCalculated; } set { fServerCalculated = value; } }
    public BlobType BlobType { get { return fBlobType; } set { fBlobType = value; } }
    public string GeneratorName { get { return fGeneratorName; } set { fGeneratorName = value; } }
    public string DisplayLabel { get { return fDisplayLabel; } set { fDisplayLabel = value; } }
    public string DefaultValue { get { return fDefaultValue; } set { fDefaultValue = value; } }
    public string DictionaryEntry { get { return fDictionaryEntry; } set { fDictionaryEntry = value; } }
    public AlignmentType Alignment { get { return fAlignment; } set { fAlignment = value; } }

    /// <summary>
    /// True for the auto-increment data types.
    /// </summary>
    public bool AutoIncrement
    {
      // This is read-only and derived from DataType. Set DataType to AutoInc or LargeAutoInc to
      // make a field auto-increment.
      get { return (fDataType == DataType.AutoInc) || (fDataType == DataType.LargeAutoInc); }
    }

    /// <summary>
    /// Position in the owning field collection, -1 when the field belongs to none.
    /// </summary>
    public int Index
    {
      get { return fIndex; }
    }

    /// <summary>
    /// Sets the column's type (while it holds no data), auto-increment, null rule, size and caption
    /// from this field.
    /// </summary>
    public void AssignToColumn(DataColumn column)
    {
      column.ColumnName = Name;
      Type type = FieldUtils.DataTypeToType(fDataType);
      // ADO.NET refuses to change a column's DataType once its table holds rows, so the type is
      // only replaced while the column is detached or its table is empty. Otherwise the column
      // keeps its old type, and the checks below test the column's actual type, not the schema's.
      if (column.DataType != type && (column.Table == null || column.Table.Rows.Count == 0))
        column.DataType = type;
      // Only integer columns take AutoIncrement. Setting it to true on a column of another type
      // would make ADO.NET force the column to Int32 and overwrite the type chosen above.
      if (column.DataType == typeof(int) || column.DataType == typeof(long))
        column.AutoIncrement = AutoIncrement;
      // An auto-increment column accepts null even when the field is Required, so a new row can be
      // added before its value is generated.
      column.AllowDBNull = !fRequired || AutoIncrement;
      // MaxLength is set only for string columns and only when Size is positive. A Size of 0
      // leaves the column's own limit unchanged.
      if ((column.DataType == typeof(string)) && (fSize > 0))
        column.MaxLength = fSize;
      // An empty label leaves the caption as it is, which defaults to the column name.
      if (!string.IsNullOrEmpty(fDisplayLabel))
        column.Caption = fDisplayLabel;
    }

    protected override void CloneFrom(object aSource)
    {
      base.CloneFrom(aSource);
      SchemaField source = (SchemaField)aSource;
      fDataType = source.fDataType; fSize = source.fSize; fDecimalPrecision = source.fDecimalPrecision;
      fDecimalScale = source.fDecimalScale; fInPrimaryKey = source.fInPrimaryKey; fLogChanges = source.fLogChanges;
      fServerAutoRefresh = source.fServerAutoRefresh; fReadOnly = source.fReadOnly; fRequired = source.fRequired;
      fCalculated = source.fCalculated; fServerCalculated = source.fServerCalculated; fBlobType = source.fBlobType;
      fGeneratorName = source.fGeneratorName; fDisplayLabel = source.fDisplayLabel; fDefaultValue = source.fDefaultValue;
      fDictionaryEntry = source.fDictionaryEntry; fAlignment = source.fAlignment;
    }
  }

  [Xml("Type", "TDAFieldCollection")]
  [Xml("ItemClass", "TDAField")]
  [XmlListOptions(typeof(SchemaField), XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item", true)]
  public class SchemaFieldCollection : NamedSchemaCollection<SchemaField>
  {
    /// <summary>
    /// Field names are compared case-insensitively, so names differing only in case cannot be told
    /// apart.
    /// </summary>
    public SchemaFieldCollection() : base(true) { }

    public SchemaField Add(string name)
    {
      SchemaField result = new SchemaField(name);
      Add(result);
      return result;
    }

    /// <summary>
    /// Adds a field that describes the column: name, type, size, key membership and expression.
    /// </summary>
    public SchemaField AddFromColumn(DataColumn column)
    {
      SchemaField result = Add(column.ColumnName);
      result.DataType = FieldUtils.TypeToDataType(column.DataType, true);
      // Auto-increment overrides the mapped type. A long column becomes LargeAutoInc, and an
      // auto-increment column of any other type becomes AutoInc.
      if (column.AutoIncrement)
        result.DataType = column.DataType == typeof(long) ? DataType.LargeAutoInc : DataType.AutoInc;
      // Size is taken only from string columns with a positive MaxLength. Other columns leave Size
      // at 0.
      if (column.DataType == typeof(string) && column.MaxLength > 0)
        result.Size = column.MaxLength;
      result.Required = !column.AllowDBNull;
      result.ReadOnly = column.ReadOnly;
      result.Calculated = !string.IsNullOrEmpty(column.Expression);
      // A column not attached to a table is never marked as a key field.
      if (column.Table != null)
        result.InPrimaryKey = Array.IndexOf(column.Table.PrimaryKey, column) >= 0;
      // DataColumn.Caption returns ColumnName when no caption was set. Comparing the two therefore
      // leaves DisplayLabel null, not a copy of the name, for a column with no caption of its own.
      if (column.Caption != column.ColumnName)
        result.DisplayLabel = column.Caption;
      return result;
    }

    public SchemaField get_ItemByName(string name)
    {
      return ItemByName(name);
    }

    public int IndexOf(string name)
    {
      return IndexOfName(name);
    }

    /// <summary>
    /// Each call scans every field and builds a new array, so the count properties below cost a
    /// full pass on each read.
    /// </summary>
    private SchemaField[] Select(Predicate<SchemaField> match)
    {
      List<SchemaField> result = new List<SchemaField>();
      foreach (SchemaField field in this)
        if (match(field))
          result.Add(field);
      return result.ToArray();
    }

    public SchemaField[] GetAllFields() { return Select(f => true); }
    public SchemaField[] GetPrimaryKeyFields() { return Select(f => f.InPrimaryKey); }
    public SchemaField[] GetLoggedFields() { return Select(f => f.LogChanges); }
    public SchemaField[] GetServerRefreshedFields() { return Select(f => f.ServerAutoRefresh); }

    /// <summary>
    /// The fields a delta carries values of: stored (not calculated) fields whose changes are
    /// logged, and the key fields.
    /// </summary>
    public SchemaField[] GetDeltaFields() { return Select(f => !f.Calculated && (f.LogChanges || f.InPrimaryKey)); }

    public bool HasServerRefreshFields() { return GetServerRefreshedFields().Length > 0; }
    public int PrimaryKeyFieldCount { get { return GetPrimaryKeyFields().Length; } }
    public int LoggedFieldCount { get { return GetLoggedFields().Length; } }

    /// <summary>
    /// Every insert, including Add, renumbers all fields, so Index always equals the field's
    /// position. The cost is linear in Count.
    /// </summary>
    protected override void InsertItem(int index, SchemaField item)
    {
      base.InsertItem(index, item);
      Reindex();
    }

    protected override void RemoveItem(int index)
    {
      // The removed field is reset to -1 before it leaves, so a field held outside the collection
      // never reports a stale position.
      this[index].fIndex = -1;
      base.RemoveItem(index);
      Reindex();
    }

    /// <summary>
    /// Gives each field its position, 0 to Count - 1. A field that is in no collection keeps -1.
    /// </summary>
    private void Reindex()
    {
      for (int i = 0; i < Count; i++)
        this[i].fIndex = i;
    }
  }
  #endregion

  #region Parameters
  [Xml("Type", "TDAParam")]
  public class SchemaParameter : SchemaElement
  {
    public SchemaParameter() { }
    public SchemaParameter(string name, INameChangeNotification notification = null) : base(name, notification) { }

    public SchemaParameter(string name, DataType dataType, BranoMex.SDK.ParameterDirection direction, int size, int scale, int precision, BlobType blobType)
      : base(name, null)
    {
      fDataType = dataType;
      // The direction is stored as given and is not checked against the data type.
      fDirection = direction;
      fSize = size;
      fDecimalScale = scale;
      fDecimalPrecision = precision;
      fBlobType = blobType;
    }

    private DataType fDataType;
    private BranoMex.SDK.ParameterDirection fDirection;
    private int fSize, fDecimalScale, fDecimalPrecision;
    private BlobType fBlobType;
    private string fValue;

    public DataType DataType { get { return fDataType; } set { fDataType = value; } }
    public BranoMex.SDK.ParameterDirection Direction { get { return fDirection; } set { fDirection = value; } }
    public int Size { get { return fSize; } set { fSize = value; } }
    public int DecimalScale { get { return fDecimalScale; } set { fDecimalScale = value; } }
    public int DecimalPrecision { get { return fDecimalPrecision; } set { fDecimalPrecision = value; } }
    public BlobType BlobType { get { return fBlobType; } set { fBlobType = value; } }
    public string Value { get { return fValue; } set { fValue = value; } }

    protected override void CloneFrom(object aSource)
    {
      base.CloneFrom(aSource);
      SchemaParameter source = (SchemaParameter)aSource;
      fDataType = source.fDataType; fDirection = source.fDirection; fSize = source.fSize;
      fDecimalScale = source.fDecimalScale; fDecimalPrecision = source.fDecimalPrecision;
      fBlobType = source.fBlobType; fValue = source.fValue;
    }
  }

  [Xml("Type", "TDAParamCollection")]
  [Xml("ItemClass", "TDAParam")]
  [XmlListOptions(typeof(SchemaParameter), XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item", true)]
  public class SchemaParameterCollection : NamedSchemaCollection<SchemaParameter>
  {
    public SchemaParameterCollection() : base(true) { }

    public SchemaParameter Add(string name)
    {
      SchemaParameter result = new SchemaParameter(name);
      Add(result);
      return result;
    }

    public SchemaParameter AddFromParameter(IDataParameter parameter)
    {
      SchemaParameter result = Add(parameter.ParameterName);
      // The type goes DbType, then CLR type, then DataType, so it can only be as precise as the
      // middle step allows.
      result.DataType = FieldUtils.TypeToDataType(FieldUtils.DbTypeToType(parameter.DbType), true);
      // Input and any value not listed map to In.
      switch (parameter.Direction)
      {
        case System.Data.ParameterDirection.Output: result.Direction = BranoMex.SDK.ParameterDirection.Out; break;
        case System.Data.ParameterDirection.InputOutput: result.Direction = BranoMex.SDK.ParameterDirection.InOut; break;
        case System.Data.ParameterDirection.ReturnValue: result.Direction = BranoMex.SDK.ParameterDirection.Result; break;
        default: result.Direction = BranoMex.SDK.ParameterDirection.In; break;
      }
      // Size, precision and scale are read only from IDbDataParameter. A plain IDataParameter
      // leaves them at 0.
      if (parameter is IDbDataParameter)
      {
        result.Size = ((IDbDataParameter)parameter).Size;
        result.DecimalPrecision = ((IDbDataParameter)parameter).Precision;
        result.DecimalScale = ((IDbDataParameter)parameter).Scale;
      }
      return result;
    }
  }
  #endregion

  #region Statements and column mappings
  [Xml("Type", "TDAColumnMapping")]
  public class SchemaColumnMapping
  {
    public SchemaColumnMapping() { }

    public SchemaColumnMapping(string dataTableField, string tableField, string sqlOrigin)
    {
      DataTableField = dataTableField;
      TableField = tableField;
      SQLOrigin = sqlOrigin;
    }

    /// <summary>Field name in the schema table.</summary>
    public string DataTableField { get; set; }
    /// <summary>Column name in the database table.</summary>
    public string TableField { get; set; }
    /// <summary>Column expression in the SQL text.</summary>
    public string SQLOrigin { get; set; }

    public SchemaColumnMapping Clone()
    {
      return new SchemaColumnMapping(DataTableField, TableField, SQLOrigin);
    }
  }

  [Xml("Type", "TDAColumnMappingCollection")]
  [Xml("ItemClass", "TDAColumnMapping")]
  [XmlListOptions(typeof(SchemaColumnMapping), XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item", true)]
  public class SchemaColumnMappingCollection : Collection<SchemaColumnMapping>
  {
    public SchemaColumnMapping Add(string dataTableField, string tableField, string sqlOrigin)
    {
      SchemaColumnMapping result = new SchemaColumnMapping(dataTableField, tableField, sqlOrigin);
      Add(result);
      return result;
    }

    /// <summary>
    /// The mapping of a schema table field, or null.
    /// </summary>
    public SchemaColumnMapping FindItem(string dataTableField)
    {
      // Matching ignores case ordinally, and the first match wins if two mappings share a name.
      foreach (SchemaColumnMapping mapping in this)
        if (string.Equals(mapping.DataTableField, dataTableField, StringComparison.OrdinalIgnoreCase))
          return mapping;
      return null;
    }

    public SchemaColumnMapping FindItemByTableField(string tableField)
    {
      foreach (SchemaColumnMapping mapping in this)
        if (string.Equals(mapping.TableField, tableField, StringComparison.OrdinalIgnoreCase))
          return mapping;
      return null;
    }

    public SchemaColumnMapping ItemByTableField(string tableField)
    {
      SchemaColumnMapping result = FindItemByTableField(tableField);
      if (result == null)
        throw new DASchemaException("Column mapping for table field {0} not found", tableField);
      return result;
    }

    /// <summary>
    /// Unlike FindItem, a missing mapping throws DASchemaException instead of returning null.
    /// </summary>
    public SchemaColumnMapping this[string dataTableField]
    {
      get
      {
        SchemaColumnMapping result = FindItem(dataTableField);
        if (result == null)
          throw new DASchemaException("Column mapping for field {0} not found", dataTableField);
        return result;
      }
    }
  }

  [Xml("Type", "TDAStatement")]
  public class SchemaSQLStatement
  {
    private readonly SchemaColumnMappingCollection fColumnMappings = new SchemaColumnMappingCollection();

    public string Connection { get; set; }
    public string ConnectionType { get; set; }
    public bool Default { get; set; }
    public string SQL { get; set; }
    public StatementType StatementType { get; set; }
    public string TargetTable { get; set; }
    public string GeneratorName { get; set; }
    public SchemaColumnMappingCollection ColumnMappings { get { return fColumnMappings; } }

    /// <summary>
    /// Column mappings are copied one by one, so the clone's list is independent of this one.
    /// </summary>
    public SchemaSQLStatement Clone()
    {
      SchemaSQLStatement result = new SchemaSQLStatement();
      result.Connection = Connection; result.ConnectionType = ConnectionType; result.Default = Default;
      result.SQL = SQL; result.StatementType = StatementType; result.TargetTable = TargetTable;
      result.GeneratorName = GeneratorName;
      foreach (SchemaColumnMapping mapping in fColumnMappings)
        result.ColumnMappings.Add(mapping.Clone());
      return result;
    }
  }

  [Xml("Type", "TDAStatementCollection")]
  [Xml("ItemClass", "TDAStatement")]
  [XmlListOptions(typeof(SchemaSQLStatement), XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item", true)]
  public class SchemaSQLStatementCollection : Collection<SchemaSQLStatement>
  {
  }
  #endregion

  #region Tables and commands
  /// <summary>
  /// A schema element run as SQL: a data table or a command, with its parameters and statements.
  /// </summary>
  public class SQLSchemaElement : SchemaElement
  {
    public SQLSchemaElement() { }
    public SQLSchemaElement(string name, INameChangeNotification notification = null) : base(name, notification) { }

    private bool fIsPublic = true;
    private readonly SchemaParameterCollection fParameters = new SchemaParameterCollection();
    private readonly SchemaSQLStatementCollection fStatements = new SchemaSQLStatementCollection();

    /// <summary>
    /// Keep in step with the true initializer of fIsPublic.
    /// </summary>
    [DefaultValue(true)]
    public bool IsPublic { get { return fIsPublic; } set { fIsPublic = value; } }
    public SchemaParameterCollection Parameters { get { return fParameters; } }
    public SchemaSQLStatementCollection Statements { get { return fStatements; } }

    /// <summary>
    /// Drops what only the server needs (the statements), leaving what a client may see.
    /// </summary>
    public virtual void Reduce()
    {
      // Parameters and the public flag stay, so a reduced element still describes how to call it.
      fStatements.Clear();
    }

    protected override void CloneFrom(object aSource)
    {
      base.CloneFrom(aSource);
      SQLSchemaElement source = (SQLSchemaElement)aSource;
      fIsPublic = source.fIsPublic;
      // The lists are cleared before copying, so CloneFrom on an existing element replaces its
      // parameters and statements and does not append to them. Parameters and statements are deep
      // copies, not shared with the source.
      fParameters.Clear();
      foreach (SchemaParameter parameter in source.fParameters)
        fParameters.Add((SchemaParameter)parameter.Clone());
      fStatements.Clear();
      foreach (SchemaSQLStatement statement in source.fStatements)
        fStatements.Add(statement.Clone());
    }
  }

  [Xml("Type", "TDADataset")]
  public class SchemaDataTable : SQLSchemaElement
  {
    public SchemaDataTable() { }
    public SchemaDataTable(string name, INameChangeNotification notification = null) : base(name, notification) { }

    private readonly SchemaFieldCollection fFields = new SchemaFieldCollection();
    private readonly SchemaClientBusinessRuleScript fBusinessRulesClient = new SchemaClientBusinessRuleScript();
    private bool fReadOnly;
    private string fDynamicWhereXML, fInsertCommand, fUpdateCommand, fDeleteCommand;

    public SchemaFieldCollection Fields { get { return fFields; } }
    public SchemaClientBusinessRuleScript BusinessRulesClient { get { return fBusinessRulesClient; } }
    public bool ReadOnly { get { return fReadOnly; } set { fReadOnly = value; } }
    public string DynamicWhereXML { get { return fDynamicWhereXML; } set { fDynamicWhereXML = value; } }
    public string InsertCommand { get { return fInsertCommand; } set { fInsertCommand = value; } }
    public string UpdateCommand { get { return fUpdateCommand; } set { fUpdateCommand = value; } }
    public string DeleteCommand { get { return fDeleteCommand; } set { fDeleteCommand = value; } }

    protected override void CloneFrom(object aSource)
    {
      base.CloneFrom(aSource);
      SchemaDataTable source = (SchemaDataTable)aSource;
      // Each cloned field gets a fresh index from the collection as it is added, matching its
      // position in the source.
      fFields.Clear();
      foreach (SchemaField field in source.fFields)
        fFields.Add((SchemaField)field.Clone());
      fBusinessRulesClient.CloneFrom(source.fBusinessRulesClient);
      fReadOnly = source.fReadOnly;
      fDynamicWhereXML = source.fDynamicWhereXML;
      fInsertCommand = source.fInsertCommand;
      fUpdateCommand = source.fUpdateCommand;
      fDeleteCommand = source.fDeleteCommand;
    }

    /// <summary>
    /// Builds a SchemaDataTable directly. A subtype that needs to keep its own type overrides this,
    /// as the union table does.
    /// </summary>
    public override object Clone()
    {
      SchemaDataTable result = new SchemaDataTable();
      result.CloneFrom(this);
      return result;
    }
  }

  /// <summary>
  /// One source of a union table, with the mapping of its columns to the union's fields.
  /// </summary>
  [Xml("Type", "TDAUnionSourceTable")]
  public class SchemaUnionSourceTable : SchemaElement
  {
    public SchemaUnionSourceTable() { }
    public SchemaUnionSourceTable(string name, INameChangeNotification notification = null) : base(name, notification) { }

    private readonly SchemaColumnMappingCollection fColumnMappings = new SchemaColumnMappingCollection();
    public SchemaColumnMappingCollection ColumnMappings { get { return fColumnMappings; } }

    protected override void CloneFrom(object aSource)
    {
      base.CloneFrom(aSource);
      fColumnMappings.Clear();
      foreach (SchemaColumnMapping mapping in ((SchemaUnionSourceTable)aSource).fColumnMappings)
        fColumnMappings.Add(mapping.Clone());
    }
  }

  [Xml("Type", "TDAUnionSourceTableCollection")]
  [Xml("ItemClass", "TDAUnionSourceTable")]
  [XmlListOptions(typeof(SchemaUnionSourceTable), XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item", true)]
  public class SchemaUnionSourceTableCollection : NamedSchemaCollection<SchemaUnionSourceTable>
  {
    public SchemaUnionSourceTableCollection() : base(true) { }
  }

  /// <summary>
  /// A table whose rows come from several source tables one after another.
  /// </summary>
  [Xml("Type", "TDAUnionDataTable")]
  public class SchemaUnionDataTable : SchemaDataTable
  {
    public SchemaUnionDataTable() { }
    public SchemaUnionDataTable(string name, INameChangeNotification notification = null) : base(name, notification) { }

    private readonly SchemaUnionSourceTableCollection fSourceTables = new SchemaUnionSourceTableCollection();
    public SchemaUnionSourceTableCollection SourceTables { get { return fSourceTables; } }
    public string DefaultSourceTable { get; set; }

    protected override void CloneFrom(object aSource)
    {
      base.CloneFrom(aSource);
      SchemaUnionDataTable source = (SchemaUnionDataTable)aSource;
      DefaultSourceTable = source.DefaultSourceTable;
      fSourceTables.Clear();
      // Each source table is cloned through SchemaElement.Clone, which keeps its runtime type.
      foreach (SchemaUnionSourceTable table in source.fSourceTables)
        fSourceTables.Add((SchemaUnionSourceTable)table.Clone());
    }

    public override object Clone()
    {
      SchemaUnionDataTable result = new SchemaUnionDataTable();
      result.CloneFrom(this);
      return result;
    }
  }

  [Xml("Type", "TDAUnionDataTableCollection")]
  [Xml("ItemClass", "TDAUnionDataTable")]
  [XmlListOptions(typeof(SchemaUnionDataTable), XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item", true)]
  public class SchemaUnionDataTableCollection : NamedSchemaCollection<SchemaUnionDataTable>
  {
    public SchemaUnionDataTableCollection() { }
    public SchemaUnionDataTableCollection(bool caseInsensitive) : base(caseInsensitive) { }
  }

  /// <summary>
  /// One pair of fields a join source table is linked by.
  /// </summary>
  [Xml("Type", "TDAJoinCondition")]
  public class JoinCondition : ICloneable
  {
    public string FromTableName { get; set; }
    public string FromFieldName { get; set; }
    public string ToTableName { get; set; }
    public string ToFieldName { get; set; }

    /// <summary>
    /// A shallow copy is enough here, because every member is an immutable string.
    /// </summary>
    public object Clone()
    {
      return MemberwiseClone();
    }
  }

  [Xml("Type", "TDAJoinConditionCollection")]
  [Xml("ItemClass", "TDAJoinCondition")]
  [XmlListOptions(typeof(JoinCondition), XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item", true)]
  [XmlSkip("Capacity")]
  public class JoinConditionCollection : List<JoinCondition>
  {
  }
  #endregion

  #region Relationships and update rules
  [Xml("Type", "TDARelationship")]
  public class SchemaRelationship : SchemaElement
  {
    public SchemaRelationship() { }
    public SchemaRelationship(string name, INameChangeNotification notification = null) : base(name, notification) { }

    public string MasterDataTableName { get; set; }
    public string MasterFields { get; set; }
    public string DetailDataTableName { get; set; }
    public string DetailFields { get; set; }
    public RelationshipType RelationshipType { get; set; }

    protected override void CloneFrom(object aSource)
    {
      base.CloneFrom(aSource);
      SchemaRelationship source = (SchemaRelationship)aSource;
      MasterDataTableName = source.MasterDataTableName; MasterFields = source.MasterFields;
      DetailDataTableName = source.DetailDataTableName; DetailFields = source.DetailFields;
      RelationshipType = source.RelationshipType;
    }
  }

  [Xml("Type", "TDARelationshipCollection")]
  [Xml("ItemClass", "TDARelationship")]
  [XmlListOptions(typeof(SchemaRelationship), XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item", true)]
  public class SchemaRelationshipCollection : NamedSchemaCollection<SchemaRelationship>
  {
    public SchemaRelationshipCollection() { }
    public SchemaRelationshipCollection(bool caseInsensitive) : base(caseInsensitive) { }
  }

  /// <summary>
  /// Which changes of a table an update may apply.
  /// </summary>
  [Xml("Type", "TDAUpdateRule")]
  public class SchemaUpdateRule : SchemaElement
  {
    public SchemaUpdateRule() { }
    public SchemaUpdateRule(string name, INameChangeNotification notification = null) : base(name, notification) { }

    /// <summary>
    /// All three start true, so a new rule forbids nothing until a flag is cleared. The
    /// DefaultValue attributes must match these initializers.
    /// </summary>
    private bool fAllowInsert = true, fAllowUpdate = true, fAllowDelete = true;
    public string DataTableName { get; set; }
    [DefaultValue(true)]
    public bool AllowInsert { get { return fAllowInsert; } set { fAllowInsert = value; } }
    [DefaultValue(true)]
    public bool AllowUpdate { get { return fAllowUpdate; } set { fAllowUpdate = value; } }
    [DefaultValue(true)]
    public bool AllowDelete { get { return fAllowDelete; } set { fAllowDelete = value; } }

    protected override void CloneFrom(object aSource)
    {
      base.CloneFrom(aSource);
      SchemaUpdateRule source = (SchemaUpdateRule)aSource;
      DataTableName = source.DataTableName;
      fAllowInsert = source.fAllowInsert; fAllowUpdate = source.fAllowUpdate; fAllowDelete = source.fAllowDelete;
    }
  }

  [Xml("Type", "TDAUpdateRuleCollection")]
  [Xml("ItemClass", "TDAUpdateRule")]
  [XmlListOptions(typeof(SchemaUpdateRule), XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item", true)]
  public class SchemaUpdateRuleCollection : NamedSchemaCollection<SchemaUpdateRule>
  {
    public SchemaUpdateRuleCollection() { }
    public SchemaUpdateRuleCollection(bool caseInsensitive) : base(caseInsensitive) { }
  }
  #endregion

  /// <summary>
  /// A Data Abstract schema: data, union and join tables, commands, relationships and update
  /// rules. It is saved and loaded as XML or JSON (.daSchema files).
  /// </summary>
  [XmlRename("Schema")]
  public class Schema : SerializableComponent
  {
    public Schema() { }
    public Schema(IContainer container) : base(container) { }

    private readonly SchemaDataTableCollection fDataTables = new SchemaDataTableCollection(true);
    private readonly SchemaUnionDataTableCollection fUnionDataTables = new SchemaUnionDataTableCollection(true);
    private readonly SchemaJoinDataTableCollection fJoinDataTables = new SchemaJoinDataTableCollection(true);
    private readonly SchemaCommandCollection fCommands = new SchemaCommandCollection(true);
    private readonly SchemaRelationshipCollection fRelationships = new SchemaRelationshipCollection(true);
    private readonly SchemaUpdateRuleCollection fUpdateRules = new SchemaUpdateRuleCollection(true);
    private readonly SchemaBusinessRuleScript fBusinessRulesServer = new SchemaBusinessRuleScript();

    public string Version { get; set; }
    public string Description { get; set; }
    public SchemaDataTableCollection DataTables { get { return fDataTables; } }
    public SchemaUnionDataTableCollection UnionDataTables { get { return fUnionDataTables; } }
    public SchemaJoinDataTableCollection JoinDataTables { get { return fJoinDataTables; } }
    public SchemaCommandCollection Commands { get { return fCommands; } }
    public SchemaRelationshipCollection Relationships { get { return fRelationships; } }
    public SchemaUpdateRuleCollection UpdateRules { get { return fUpdateRules; } }
    public SchemaBusinessRuleScript BusinessRulesServer { get { return fBusinessRulesServer; } }

    /// <summary>
    /// A data, union or join table of that name (case-insensitive), or null.
    /// </summary>
    public SchemaDataTable FindDataset(string name)
    {
      // Lookup order is data tables, then union tables, then join tables. If one name exists in
      // more than one list, the first list that holds it wins. All three lists compare names
      // case-insensitively.
      SchemaDataTable result = fDataTables.FindItem(name);
      if (result == null)
        result = fUnionDataTables.FindItem(name);
      if (result == null)
        result = fJoinDataTables.FindItem(name);
      return result;
    }

    public SchemaCommand FindCommand(string name)
    {
      return fCommands.FindItem(name);
    }

    /// <summary>
    /// Only the collections are emptied. Version, Description and BusinessRulesServer keep their
    /// values.
    /// </summary>
    public void Clear()
    {
      fDataTables.Clear(); fUnionDataTables.Clear(); fJoinDataTables.Clear();
      fCommands.Clear(); fRelationships.Clear(); fUpdateRules.Clear();
    }

    /// <summary>
    /// A schema table with a field for each column of the data table.
    /// </summary>
    public static SchemaDataTable DeriveDataTableSchema(DataTable table)
    {
      SchemaDataTable result = new SchemaDataTable(table.TableName);
      // Fields are added in column order, so each field's Index equals its column's ordinal.
      foreach (DataColumn column in table.Columns)
        result.Fields.AddFromColumn(column);
      return result;
    }

    /// <summary>
    /// A schema table with a field for each column of the reader's result.
    /// </summary>
    public static SchemaDataTable DeriveDataReaderSchema(IDataReader reader, string tableName)
    {
      SchemaDataTable result = new SchemaDataTable(tableName);
      // Only the name and type are taken. Size, Required and key membership stay at their
      // defaults, and LogChanges stays true.
      for (int i = 0; i < reader.FieldCount; i++)
      {
        SchemaField field = result.Fields.Add(reader.GetName(i));
        field.DataType = FieldUtils.TypeToDataType(reader.GetFieldType(i), true);
      }
      return result;
    }
  }
}
