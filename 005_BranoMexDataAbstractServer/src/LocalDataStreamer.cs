/*
 * A DataStreamer that writes nothing to a stream and instead passes each data reader to a fill
 * delegate supplied at construction. Writing a reader builds field descriptions from the table
 * schema and resolves each field to a reader column index through the union and column mappings.
 * It then calls the delegate and returns its int result. Stream setup, reading, delta and schema
 * I/O are empty overrides, and those that return values return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
	sealed class LocalDataStreamer : BranoMex.DataAbstract.DataStreamer
	{
		/// <summary>
		/// Receives the reader, the prepared DataForAppend, the union flag and the union source
		/// index.
		/// </summary>
		private readonly Func<IDataReader, DataForAppend, bool, int, int> fFillMethod;

		public LocalDataStreamer(Func<IDataReader, DataForAppend, bool, int, int> fillMethod)
		{
			this.fFillMethod = fillMethod;
		}

		#region Overriden methods and properties

		public override StreamType StreamType
		{
			get { return StreamType.None; }
		}

		public override void InternalInitializeStreamer(Stream dataStream, StreamerInitialization mode)
		{
		}

		public override void InternalFinalizeStreamer()
		{
		}

		public override void InternalWriteDataReader(IDataReader reader, SchemaDataTable tableSchema, int maxRecords, bool includeSchema)
		{
			InternalWriteDataReader(reader, tableSchema, null, maxRecords, includeSchema, null);
		}

		public override void InternalWriteDataReader(IDataReader reader, SchemaDataTable tableSchema, string[] fields, int maxRecords, bool includeSchema, SchemaColumnMappingCollection columnMapping)
		{
			// Runs the three phases in order, passing -1 as the union source index.
			var dataForAppend = InternalBeginWriteDataReader(tableSchema, fields, maxRecords, includeSchema);
			InternalWriteDataReaderData(reader, columnMapping, dataForAppend, -1);
			InternalEndWriteDataReader(dataForAppend);
		}

		public override DataForAppend InternalBeginWriteDataReader(SchemaDataTable tableSchema, string[] fields, int maxRecords, bool includeSchema)
		{
			var fieldsList = new List<FieldInfo>();
			if (tableSchema.Fields != null)
			{
				int ordinal = 0;
				foreach (SchemaField sf in tableSchema.Fields)
				{
					// Calculated fields are always left out, and when a non-empty fields list is
					// given, a field is kept only if ItemExistInArray finds its name there.
					if (sf.Calculated)
						continue;
					if ((fields != null) && (fields.Length > 0) && !ItemExistInArray(fields, sf.Name))
						continue;
					FieldInfo fi;
					fi.FieldName = sf.Name;
					fi.FieldDataType = sf.DataType;
					fi.FieldSize = sf.Size;
					// Ordinal counts only the fields that are kept, e.g. schema A, B (calculated),
					// C with no filter gives A=0 and C=1; InternalWriteDataReaderData later
					// replaces these indices when a schema is set.
					fi.MapToFieldIndex = ordinal;
					fieldsList.Add(fi);
					ordinal++;
				}
			}

			DataForAppend data = new DataForAppend();
			data.TableSchema = tableSchema;
			data.CountOfRecordsPosition = includeSchema ? 1 : 0;
			data.RecordCount = 0;
			data.MaxRowCount = maxRecords;
			data.EndDataPosition = -1;
			data.FieldsInfo = fieldsList.ToArray();

			return data;
		}

		// Has no separate begin/end operations. Analog of this is a call of InternalWriteDataReader.
		// Client gives all data in one piece, we don't have separate operations of init and save data to stream
		public override int InternalEndWriteDataReader(DataForAppend data)
		{
			return 0;
		}

		public override int InternalWriteDataReaderData(IDataReader reader, SchemaColumnMappingCollection columnMapping, DataForAppend data, int unionSource)
		{
			// This is the same array as data.FieldsInfo, so the fill method sees the indices
			// written below; the writes go through fieldsInfo[i] because field is a copy of the
			// struct.
			var fieldsInfo = data.FieldsInfo;
			var isUnion = false;

			if (data.TableSchema != null)
			{
				SchemaColumnMappingCollection primaryColumnMapping = columnMapping;
				SchemaColumnMappingCollection secondaryColumnMapping = null;

				isUnion = data.TableSchema is SchemaUnionDataTable;

				if (isUnion)
				{
					// For a union, the chosen source table's ColumnMappings are applied before the
					// primary mapping.
					var schemaUnionSourceTable = ((SchemaUnionDataTable)data.TableSchema).SourceTables[unionSource];
					secondaryColumnMapping = schemaUnionSourceTable.ColumnMappings;
				}

				// fill fieldNames with current order of fields in source cursor
				var fieldNames = new string[reader.FieldCount];
				{
					for (int i = 0; i < reader.FieldCount; i++)
						fieldNames[i] = reader.GetName(i);
				}

				// populate Data.FieldsInfo[i].MapToFieldIndex with correct field indices from cursor
				for (int i = 0, n = fieldsInfo?.Length ?? 0; i < n; i++)
				{
					var field = fieldsInfo[i];
					var name = field.FieldName;

					// For unions, the @SourceTable field skips the reset below and keeps the index
					// it already had.
					if (isUnion && (name == "@SourceTable"))
						continue;

					var fieldName = name;
					SchemaColumnMapping mapping;

                    // mapping
                    if (isUnion && secondaryColumnMapping != null)
                    {
						mapping = secondaryColumnMapping.FindItem(fieldName);

                        if (mapping != null)
                            fieldName = mapping.TableField;
                    }

                    if (primaryColumnMapping != null)
                    {
						mapping = primaryColumnMapping.FindItem(fieldName);

                        if (mapping != null)
                            fieldName = mapping.SQLOrigin;
					}

					// lookup database field by Name 
					fieldsInfo[i].MapToFieldIndex = -1;
					for (int j = 0; j < fieldNames.Length; j++)
					{
						if (String.Equals(fieldNames[j], fieldName, StringComparison.OrdinalIgnoreCase))
						{
							fieldsInfo[i].MapToFieldIndex = j;
							break;
						}
					}
				}
			}

            // With a null TableSchema, no remapping happens and isUnion stays false.
            return this.fFillMethod(reader, data, isUnion, unionSource);
		}

		public override IDataReader InternalGetDataReader(StreamElementInfo element)
		{
            return null;
		}

        public override void InternalReadDataTable(StreamElementInfo element, System.Data.DataTable destination, bool applySchema, bool loadData)
        {
        }

        public override void InternalWriteDelta(Delta delta, bool dynamicSelect)
        {
        }

        public override void InternalReadDelta(StreamElementInfo element, Delta delta)
        {
        }

        public override void InternalWriteDataTableSchema(SchemaDataTable tableSchema, string[] fields)
        {
        }

        public override SchemaDataTable InternalReadDataTableSchema(string tableName)
        {
            return null;
        }
		
		#endregion      
	}
}
