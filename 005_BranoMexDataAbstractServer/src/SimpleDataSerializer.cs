/*
 * Fills caller-supplied SimpleDataResult objects with rows read from IDataReader instances,
 * turning each value into a string. It only writes: every reading, delta and schema-writing
 * override throws NotSupportedException. Each table goes through three steps. The begin step picks
 * the non-calculated fields, optionally narrowed by a field-name filter. The data step matches
 * those fields to reader columns by name and copies the rows. The end step moves on to the next
 * slot. The fIndex counter, reset when the streamer is initialized, selects which Target entry
 * receives the current table, so Target must hold one entry per table written, in order.
 */
using System;

using System.Collections.Generic;
using System.Data;
using System.IO;

using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Schema;

using ConnectionState = System.Data.ConnectionState;

namespace BranoMex.DataAbstract.Server
{
  public class SimpleDataSerializer : DataStreamer
  {

    public SimpleDataSerializer()
    {
    }

    public SimpleDataSerializer(System.ComponentModel.IContainer container)
      : base(container)
    {
    }
    public SimpleDataSerializer(Stream dataStream, StreamerInitialization mode)
      : base(dataStream, mode)
    {

    }

    /// <summary>
    /// Position in Target of the table being written; InternalEndWriteDataReader moves it up by one
    /// and InternalInitializeStreamer sets it back to 0.
    /// </summary>
    int fIndex;
    SimpleDataResult[] sf;
    /// <summary>
    /// Destination array, read by index; the entry for each written table must be non-null, or the
    /// data step throws DAException.
    /// </summary>
    public SimpleDataResult[] Target
    {
      get
      {
        return sf;
      }
      set
      {
        sf = value;
      }
    }

    public override StreamType StreamType
    {
      get
      {
        return StreamType.SimpleData;
      }
    }

    /// <summary>
    /// Only the slot counter is reset; the stream and mode arguments are not used here.
    /// </summary>
    protected override void InternalInitializeStreamer(Stream dataStream, StreamerInitialization mode)
    {
      fIndex = 0;
    }

    protected override void InternalFinalizeStreamer()
    {

    }

    protected override void InternalWriteDataReader(IDataReader reader, Schema.SchemaDataTable tableSchema, int maxRecords, bool includeSchema)
    {
      // Passes no field filter and no column mapping, so every non-calculated schema field is
      // written under its own name.
      InternalWriteDataReader(reader, tableSchema, null, maxRecords, includeSchema, null);
    }

    protected override void InternalWriteDataReader(IDataReader reader, SchemaDataTable tableSchema, string[] fields, int maxRecords, bool includeSchema, SchemaColumnMappingCollection columnMapping)
    {
      DataForAppend data = InternalBeginWriteDataReader(tableSchema, fields, maxRecords, includeSchema);
      InternalWriteDataReaderData(reader, columnMapping, data, -1);
      InternalEndWriteDataReader(data);
    }

    protected override DataForAppend InternalBeginWriteDataReader(SchemaDataTable tableSchema, string[] fields, int maxRecords, bool includeSchema)
    {
      List<FieldInfo> fieldInfo = new List<FieldInfo>();
      // A schema whose Fields is null yields an empty field list rather than an error.
      int j = tableSchema.Fields?.Count ?? 0;

      for (int i = 0; i < j; i++)
      {
        SchemaField Field = tableSchema.Fields[i];
        if (Field.Calculated)
          continue;
        // A null or empty filter admits every field; otherwise the field's name must appear in
        // fields.
        if ((fields?.Length ?? 0) > 0 &&
            !ItemExistInArray(fields, Field.Name))
          continue;

        FieldInfo info = new FieldInfo();
        info.FieldName = Field.Name;
        info.FieldDataType = Field.DataType;
        info.FieldSize = Field.Size;
        // Provisional schema index; the data step replaces it with the index of the matching
        // reader column.
        info.MapToFieldIndex = i;
        fieldInfo.Add(info);
      }

      DataForAppend result = new DataForAppend();
      result.TableSchema = tableSchema;
      // Used only as a flag: a non-zero value tells the data step to rebuild the destination's
      // field descriptions.
      result.CountOfRecordsPosition = includeSchema ? 1 : 0;
      result.RecordCount = 0;
      result.MaxRowCount = maxRecords;
      result.EndDataPosition = -1;
      result.FieldsInfo = fieldInfo.ToArray();
      return result;
    }

    protected override int InternalEndWriteDataReader(DataForAppend data)
    {
      // Moves to the next Target slot so the following table lands in its own result.
      fIndex++;
      return 0;
    }

    protected override int InternalWriteDataReaderData(IDataReader reader, SchemaColumnMappingCollection columnMapping, DataForAppend data, int unionSource)
    {
      SchemaColumnMappingCollection fieldMap;
      SchemaColumnMappingCollection destinationFieldMap;
      SchemaUnionSourceTable unionMap;
      string fieldName;
      string tableField;
      bool union = false;

      int recordCount = data.RecordCount;
      FieldInfo[] fieldInfo = data.FieldsInfo;
      bool includeRecordCount = data.CountOfRecordsPosition != 0;

      if (data.TableSchema != null)
      {
        fieldMap = columnMapping;
        destinationFieldMap = null;

        // For a union table, the mappings of the selected source table rename the field first, and
        // then the general columnMapping turns that name into its SQL origin.
        union = data.TableSchema is SchemaUnionDataTable;
        if (union)
        {
          unionMap = ((SchemaUnionDataTable)(data.TableSchema)).SourceTables[unionSource];
          destinationFieldMap = unionMap.ColumnMappings;
        }

        string[] readerFields = new string[reader.FieldCount];
        for (int i = 0; i <= (reader.FieldCount) - (1); i++)
        {
          readerFields[i] = reader.GetName(i);
        }

        for (int i = 0; i <= (fieldInfo?.Length ?? 0) - (1); i++)
        {
          fieldName = fieldInfo[i].FieldName;
          // The synthetic source-table column is not remapped and keeps the index set in the begin
          // step.
          if ((data.TableSchema is SchemaUnionDataTable) && fieldName == "@SourceTable")
            continue;
          tableField = fieldName;
          SchemaColumnMapping map;
          if (union && destinationFieldMap != null)
          {
            map = destinationFieldMap.FindItem(tableField);
            if (map != null)
              tableField = map.TableField;
          }
          if (fieldMap != null)
          {
            map = fieldMap.FindItem(tableField);
            if (map != null)
              tableField = map.SQLOrigin;
          }

          // Set to -1 first so that a field with no matching reader column stays null in every
          // row. For example, if field Name maps to SQLOrigin CUST_NAME and the reader has a
          // column "cust_name" in double quotes, the quotes are stripped and the case-insensitive
          // match sets MapToFieldIndex to that column's position.
          fieldInfo[i].MapToFieldIndex = -1;
          for (int j = 0; j <= (readerFields.Length) - (1); j++)
          {
            string item = readerFields[j];
            if (item.StartsWith('"') && item.EndsWith('"') && item.Length > 1)
                item = item.Substring(1, item.Length - 2);
            if (String.Equals(item, tableField, StringComparison.OrdinalIgnoreCase))
            {
              fieldInfo[i].MapToFieldIndex = j;
              break;
            }
          }
        }
      }



      // Throws IndexOutOfRangeException if more tables are written than Target holds.
      SimpleDataResult destination = sf[fIndex];
      if (destination == null)
        throw new DAException("Destination data table not found. " + data.TableSchema.Name);

      // When the schema is included, every schema field, calculated ones too, gets a description
      // in the destination; otherwise destination.FieldInfo must already be set, since rows are
      // sized from it.
      if (includeRecordCount)
      {
        destination.FieldInfo = new SimpleFieldInfo[data.TableSchema.Fields.Count];
        for (int i = 0; i <= (destination.FieldInfo?.Length ?? 0) - (1); i++)
        {
          destination.FieldInfo[i] = new SimpleFieldInfo();
          destination.FieldInfo[i].Name = data.TableSchema.Fields[i].Name;
          // Types collapse into the smaller SimpleDataType set: Currency and Decimal become
          // Decimal, the byte to 32-bit integer kinds become Integer, and text, XML and any
          // unlisted type become String.
          switch (data.TableSchema.Fields[i].DataType)
          {
            case DataType.Blob:
              destination.FieldInfo[i].DataType = SimpleDataType.Blob;
              break;
            case DataType.Boolean:
              destination.FieldInfo[i].DataType = SimpleDataType.Boolean;
              break;
            case DataType.DateTime:
              destination.FieldInfo[i].DataType = SimpleDataType.DateTime;
              break;
            case DataType.Float:
            case DataType.SingleFloat:
              destination.FieldInfo[i].DataType = SimpleDataType.Float;
              break;
            case DataType.Currency:
            case DataType.Decimal:
              destination.FieldInfo[i].DataType = SimpleDataType.Decimal;
              break;
            case DataType.Guid:
              destination.FieldInfo[i].DataType = SimpleDataType.Guid;
              break;
            case DataType.AutoInc:
            case DataType.Integer:
            case DataType.Byte:
            case DataType.ShortInt:
            case DataType.Word:
            case DataType.SmallInt:
            case DataType.Cardinal:
              destination.FieldInfo[i].DataType = SimpleDataType.Integer;
              break;
            case DataType.LargeInt:
            case DataType.LargeAutoInc:
            case DataType.LargeUInt:
              destination.FieldInfo[i].DataType = SimpleDataType.LargeInt;
              break;
            case DataType.Memo:
            case DataType.WideString:
            case DataType.WideMemo:
            case DataType.Xml:
            default:
              destination.FieldInfo[i].DataType = SimpleDataType.String;
              break;
          }
        }
      }


      List<string[]> resultData = new List<string[]>();
      while (reader.Read())
      {
        // Each row has one slot per destination field description, but slots are filled by
        // position in fieldInfo, the filtered list built in the begin step.
        string[] row = new string[destination.FieldInfo.Length];
        for (int i = 0; i <= (row?.Length ?? 0) - (1); i++)
        {
          row[i] = null;
        }

        for (int i = 0; i <= (fieldInfo.Length) - (1); i++)
        {
          // Fields of unknown type or with no matching reader column are skipped, so their slots stay null.
          if (fieldInfo[i].FieldDataType == DataType.Unknown || fieldInfo[i].MapToFieldIndex < 0)
            continue;

          row[i] = SimpleTypeConverter.ConvertType(reader.GetValue(fieldInfo[i].MapToFieldIndex), fieldInfo[i].FieldDataType);
        }
        resultData.Add(row);
        // recordCount starts from data.RecordCount, so the returned total includes rows counted by
        // earlier calls that used the same data.
        recordCount = recordCount + 1;
      }
      // Replaces any rows the destination held before.
      destination.Data = resultData.ToArray();
      data.RecordCount = recordCount;
      return recordCount;
    }

    protected override IDataReader InternalGetDataReader(StreamElementInfo element)
    {
      // Reading back is not supported by this streamer; this override and those below only throw.
      throw new NotSupportedException();
    }

    protected override void InternalReadDataTable(StreamElementInfo element, DataTable destination, bool applySchema, bool loadData)
    {
      throw new NotSupportedException();
    }

    protected override void InternalWriteDelta(Delta delta, bool dynamicSelect)
    {
      throw new NotSupportedException();
    }

    protected override void InternalReadDelta(StreamElementInfo element, Delta delta)
    {
      throw new NotSupportedException();
    }

    protected override void InternalWriteDataTableSchema(SchemaDataTable tableSchema, string[] fields)
    {
      throw new NotSupportedException();
    }

    protected override SchemaDataTable InternalReadDataTableSchema(string tableName)
    {
      throw new NotSupportedException();
    }
  }
}
