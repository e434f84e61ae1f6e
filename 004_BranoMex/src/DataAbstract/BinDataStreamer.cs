using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;
using BranoMex.Common;
using BranoMex.Common.AdvancedReflection;
using BranoMex.Common.AdvancedReflection.Descriptors;
using BranoMex.Common.Collections;
using BranoMex.DataAbstract.Schema;
using BranoMex.Common.Xml;

namespace BranoMex.DataAbstract
{
    public class BinDataStreamer : DataStreamer
    {
        internal static readonly char[] DABinSignature = new char[] { 'D', 'A', 'B', 'I', 'N', '1', '0', '0' }; //8 chars


        /// <summary>
        /// Stream offset of the 4-byte slot that holds the element table offset. It is written as 0
        /// in Write mode and filled in by DoFinalizeStreamer once the table's real position is
        /// known.
        /// </summary>
        private long fElementTableOfsPos;
        private BinStreamReader  fReader;
        private BinStreamWriter fWriter;

        private void ValidateSignature(BinStreamReader reader)
        {
            char[] sign = reader.ReadChars(8);
            if (sign.Length != 8)
                throw new DAException(string.Format("{0}: \"{1}\", but expected \"{2}\"", Properties.Resources.err_InvalidStreamSignature, new string(sign), new string(DABinSignature)));
            for (int i = 0; i < sign.Length; i++) 
                if (sign[i] != DABinSignature[i])
                    throw new DAException(string.Format("{0}: \"{1}\", but expected \"{2}\"", Properties.Resources.err_InvalidStreamSignature, new string(sign), new string(DABinSignature)));
        }
        #region DataStreamer members

        protected override void DoInitializeStreamer(object source, StreamerInitialization mode)
        {
            Stream stream = source as Stream;
            if (!stream.CanSeek)
                throw new DAException(Properties.Resources.err_StreamNotSeekable);

            // Append mode opens an existing stream. It has to start at offset 0 so the signature
            // and element table can be read back before anything is added.
            if (mode == StreamerInitialization.Append)
                stream.Seek(0, SeekOrigin.Begin);

            switch (mode)
            {
                case StreamerInitialization.Read:
                case StreamerInitialization.Append:
                    {
                        fWriter = null;
                        fReader = new BinStreamReader(stream);
                        ValidateSignature(fReader);
                        // Layout is the 8-char signature, then an Int32 offset of the element
                        // table. The elements themselves sit between the header and that table.
                        int tableOfs = fReader.ReadInteger(true);
                        // Reading the element table needs a jump to its offset. Saving here brings
                        // the reader back to just after the header, so later reads start from a
                        // known place.
                        fReader.SavePosition();
                        stream.Position = tableOfs;
                        int count = fReader.ReadInteger(false);
                        for (int i = 1; i <= count; i++)
                        {
                            BinElementInfo element = new BinElementInfo(fReader);
                            // Keys are lower-cased with the invariant culture. Every lookup of
                            // Elements in this class has to lower-case its key the same way, or it
                            // will miss.
                            Elements.Add(element.Key.ToLower(CultureInfo.InvariantCulture), element);
                        }
                        fReader.RestorePosition();
                        break;
                    }
                case StreamerInitialization.Write:
                    {
                        fReader = null;
                        fWriter = new BinStreamWriter(stream);
                        fWriter.WriteChars(DABinSignature);
                        // The offset slot is written as 0 here. It only becomes valid when
                        // DoFinalizeStreamer runs, so a stream that is never finalized has no
                        // usable element table.
                        fElementTableOfsPos = fWriter.Position;
                        fWriter.WriteInt32(0, true);
                        break;
                    }
            }
        }

        protected override void DoFinalizeStreamer()
        {
            if (InitializationMode == StreamerInitialization.Write)
            {

                //write tables list
                int tbl = (int)fWriter.Position;
                fWriter.WriteInt32(Elements.Count, false);
                foreach (StreamElementInfo element in Elements.Values)
                {
                    element.Write(fWriter);
                }


                //write ptr to tables list
                fWriter.Position = fElementTableOfsPos;
                fWriter.WriteInt32(tbl, true);
            }
        }

        protected override void DoWriteDataReader(IDataReader aDataReader, SchemaDataTable aTableSchema, int aMaxRecords, bool aIncludeSchema = false)
        {
            DoWriteDataReader(aDataReader, aTableSchema, null, aMaxRecords, aIncludeSchema, null);
        }

        protected override void DoWriteDataReader(IDataReader aDataReader, SchemaDataTable aTableSchema, string[] aFieldNames, int aMaxRecords, [Optional, DefaultParameterValue((bool)false)] bool aIncludeSchema, SchemaColumnMappingCollection aColumnMappings)
        {
            DataForAppend info = DoBeginWriteDataReader(aTableSchema, aFieldNames, aMaxRecords, aIncludeSchema);
            DoWriteDataReaderData(aDataReader, aColumnMappings, info);
            DoEndWriteDataReader(info);
        }

        protected override IDataReader DoGetDataReader(StreamElementInfo anElement)
        {
            fReader.Position = ((BinElementInfo)anElement).Offset;

            bool hasSchema = fReader.ReadBoolean();
            int schOfs = fReader.ReadInteger(true);
            if (!hasSchema)
                throw new DAException(Properties.Resources.err_NoSchemaForTable, anElement.Name);
            SchemaDataTable schema = ReadDataTableSchema(anElement.Name);
            long recordsCount = fReader.ReadInteger(true);
            
            return new BinDataReader(this, schema, (int)recordsCount);
        }
        protected override DataForAppend DoBeginWriteDataReader(SchemaDataTable aTableSchema, string[] aFieldNames, int aMaxRecords, bool aIncludeSchema = false)
        {
            List<FieldInfo> fis = new List<FieldInfo>();
            // A union table gets an extra integer primary-key field, @SourceTable. Each row then
            // carries the index of the source table it came from, so rows from different sources
            // with equal keys stay distinct.
            if (aTableSchema is SchemaUnionDataTable) 
            {
                var fld = aTableSchema.Fields.FindItem("@SourceTable");
                if (fld == null)
                {
                    fld = aTableSchema.Fields.Add("@SourceTable");
                    fld.DataType = DataType.Integer;
                    fld.InPrimaryKey = true;
                    fld.ServerAutoRefresh = true;
                }
            }
            // The element records the stream position before its data starts. Readers seek to this
            // Offset and expect to find the hasSchema flag first.
            BinElementInfo element = new BinElementInfo(aTableSchema.Name, StreamElementType.Dataset, fWriter.Position);
            Elements.Add(element.Key.ToLower(CultureInfo.InvariantCulture), element);

            // Element layout is: Boolean hasSchema, Int32 offset, Int32 record count, then the
            // rows. When a schema is present, the offset holds the position just past the schema,
            // which is also where the record count begins.
            fWriter.WriteBoolean(aIncludeSchema);
            if (aIncludeSchema)
            {
                // A placeholder is reserved because the schema's end position is unknown until it
                // has been written. The position is restored afterwards and the real value written
                // over the placeholder.
                fWriter.SavePosition();
                fWriter.WriteInt32(0, true);
                DoWriteDataTableSchema(aTableSchema, aFieldNames);
                int p = (int)fWriter.Position;
                fWriter.RestorePosition(); 
                fWriter.WriteInt32(p, true);
                // Returning to p leaves the writer after the schema, at the record-count slot.
                fWriter.Position = p;
            }
            else
                fWriter.WriteInt32(0, true);

            // The record count is also unknown until the rows are written. DoEndWriteDataReader
            // writes the final RecordCount into this slot.
            int countOfsPos = (int)fWriter.Position;
            fWriter.WriteInt32(0, true);

            //fill fields infos
            int curFieldIndex = 0;
            // Calculated fields and fields left out by aFieldNames still advance curFieldIndex.
            // MapToFieldIndex therefore stays a schema position, although DoWriteDataReaderData
            // later replaces it with a reader ordinal.
            foreach (SchemaField fld in aTableSchema.Fields)
            {
                if (fld.Calculated)
                {
                    curFieldIndex++;
                    continue;
                }

                // A null or empty aFieldNames means every non-calculated field is written. Names
                // are compared ignoring case.
                if (aFieldNames != null && aFieldNames.Length > 0 && !Find(aFieldNames, fld.Name))
                {
                    curFieldIndex++;
                    continue;
                }
                FieldInfo fi = new FieldInfo();
                fi.FieldName = fld.Name;
                fi.FieldDataType = fld.DataType;
                fi.MapToFieldIndex = curFieldIndex;
                fis.Add(fi);
                curFieldIndex++;
            }
            DataForAppend dfa = new DataForAppend();
            dfa.TableSchema = aTableSchema;
            dfa.CountOfRecordsPosition = countOfsPos;
            dfa.RecordCount = 0;
            dfa.MaxRowCount = aMaxRecords;
            // EndDataPosition and RecordCount let DoWriteDataReaderData be called more than once
            // for the same element. Each call resumes where the previous one stopped, for example
            // once per union source.
            dfa.EndDataPosition = (int)fWriter.Position;
            dfa.FieldsInfo = fis.ToArray();
            return dfa;
        }

        protected override int DoWriteDataReaderData(IDataReader aDataReader, SchemaColumnMappingCollection aColumnMappings, DataForAppend aDataForAppend, int aUnionSourceIndex = -1)
        {

            DataForAppend info = aDataForAppend;
            // The writer may have moved since the last call, so it goes back to where this
            // element's rows end.
            fWriter.Position = info.EndDataPosition;
            int curRowIndex = info.RecordCount;
            int maxRows = info.MaxRowCount;
            FieldInfo[] fis = info.FieldsInfo;

            bool isUnion = false;
            if (info.TableSchema != null)
            {
                SchemaColumnMappingCollection mapTblsColMappings = aColumnMappings;
                SchemaColumnMappingCollection mapSrcColMappings = null;
                isUnion = info.TableSchema is SchemaUnionDataTable;
                if (isUnion)
                {
                    // aUnionSourceIndex must be a valid source index when the schema is a union.
                    // The default of -1 is only usable for non-union tables.
                    var usrc = ((SchemaUnionDataTable)info.TableSchema).SourceTables[aUnionSourceIndex];
                    mapSrcColMappings = usrc.ColumnMappings;
                }

                //check mapping/src names
                var rdrHdr = new string[aDataReader.FieldCount];
                for (int i = 0; i < aDataReader.FieldCount; i++)
                {
                    rdrHdr[i] = aDataReader.GetName(i);
                }
                for (int i = 0; i < (fis?.Length ?? 0); i++)
                {
                    string fname = fis[i].FieldName;
                    if (info.TableSchema is SchemaUnionDataTable && fname == "@SourceTable")
                        continue;
                    // Name resolution runs in two steps. First the union source mapping turns the
                    // field into its TableField, then the table column mapping turns that name
                    // into its SQLOrigin. The result is matched against the reader's column names
                    // ignoring case.
                    string srcName = fname;
                    if (isUnion && mapSrcColMappings != null)
                    {
                        SchemaColumnMapping map = mapSrcColMappings.FindItem(srcName);
                        if (map != null) 
                            srcName = map.TableField;
                    }
                    if (mapTblsColMappings != null)
                    {
                        SchemaColumnMapping map = mapTblsColMappings.FindItem(srcName);
                        if (map != null)
                            srcName = map.SQLOrigin;
                    }
                    // A field with no matching reader column keeps -1. A later IsDBNull(-1) call
                    // goes to the data reader with an invalid ordinal.
                    fis[i].MapToFieldIndex = -1;
                    for (int j = 0; j < rdrHdr.Length; j++)
                    {
                        if (string.Equals(rdrHdr[j], srcName, StringComparison.OrdinalIgnoreCase))
                        {
                            fis[i].MapToFieldIndex = j;
                            break;
                        }

                    }
                }
            }

            while (aDataReader.Read())
            {
                // -1 means there is no row limit. The limit is checked after Read(), so with a
                // limit of 10 the source reader is advanced 11 times and the 11th row is dropped.
                if (maxRows > -1 && curRowIndex >= maxRows) break;
                for (int i = 0; i < (fis?.Length ?? 0); i++)
                {
                    int ordinal = fis[i].MapToFieldIndex;
                    // The @SourceTable value does not come from the reader. It is always written
                    // as Integer with the current source index.
                    if (fis[i].FieldName == "@SourceTable")
                    {
                        fWriter.WriteInt8((byte)DataType.Integer, false);
                        fWriter.WriteInt32(aUnionSourceIndex, false);
                        continue;
                    }
                    // A null is stored as just the Unknown type byte with no value. Readers treat
                    // Unknown as null and read nothing more for that field.
                    if (aDataReader.IsDBNull(ordinal))
                        fWriter.WriteInt8((byte)DataType.Unknown, false);
                    else
                    {
                        var dataType = fis[i].FieldDataType;
                        // Each value is written as a type byte followed by the payload, so readers
                        // use the stored type rather than the schema type to decode it.
                        fWriter.WriteInt8((byte)dataType, false);
                        switch (dataType)
                        {
                            case DataType.String:
                            case DataType.WideString:
                            case DataType.FixedChar:
                            case DataType.FixedWideChar:
                                fWriter.WriteString(Convert.ToString(aDataReader.GetValue(ordinal)));
                                break;
                            case DataType.DateTime:
                                fWriter.WriteDateTime(aDataReader.GetDateTime(ordinal));
                                break;
                            case DataType.Float:
                                fWriter.WriteDouble(Convert.ToDouble(aDataReader.GetValue(ordinal)));
                                break;
                            case DataType.Currency:
                                fWriter.WriteCurrency(aDataReader.GetDecimal(ordinal));
                                break;
                            case DataType.AutoInc:
                            case DataType.Integer:
                                fWriter.WriteInt32(Convert.ToInt32(aDataReader.GetValue(ordinal)), false);
                                break;
                            case DataType.SingleFloat:
                                fWriter.WriteSingle(Convert.ToSingle(aDataReader.GetValue(ordinal)));
                                break;
                            case DataType.LargeInt:
                            case DataType.LargeAutoInc:
                                fWriter.WriteInt64(aDataReader.GetInt64(ordinal), false);
                                break;
                            case DataType.Byte:
                                fWriter.WriteInt8(aDataReader.GetByte(ordinal), false);
                                break;
                            case DataType.ShortInt:
                                // ShortInt is written as one byte, so values outside 0..255 after
                                // the cast to byte lose their high bits.
                                fWriter.WriteInt8((byte)aDataReader.GetInt16(ordinal), false);
                                break;
                            case DataType.Word:
                                fWriter.WriteInt16(aDataReader.GetInt16(ordinal), false);
                                break;
                            case DataType.SmallInt:
                                fWriter.WriteInt16(aDataReader.GetInt16(ordinal), false);
                                break;
                            case DataType.Cardinal:
                                fWriter.WriteInt32(aDataReader.GetInt32(ordinal), false);
                                break;
                            case DataType.LargeUInt:
                                fWriter.WriteInt64(aDataReader.GetInt64 (ordinal), false);
                                break;
                            case DataType.Guid:
                                fWriter.WriteBytes(aDataReader.GetGuid(ordinal).ToByteArray());
                                break;
                            case DataType.Xml:
                                fWriter.WriteString(aDataReader.GetString(ordinal));
                                break;
                            case DataType.Decimal:
                                // decimal.GetBits gives four ints: the 96-bit integer split into
                                // low, mid and high words, then a flags word holding the sign and
                                // scale. Readers rebuild the value with new decimal(int[]) in the
                                // same order.
                                int[] values = decimal.GetBits(aDataReader.GetDecimal(ordinal));
                                fWriter.WriteInt32(values[0], true);
                                fWriter.WriteInt32(values[1], true);
                                fWriter.WriteInt32(values[2], true);
                                fWriter.WriteInt32(values[3], true);
                                break;
                            case DataType.Boolean:
                                fWriter.WriteBoolean(aDataReader.GetBoolean(ordinal));
                                break;
                            case DataType.Memo:
                            case DataType.WideMemo:
                                fWriter.WriteString(aDataReader.GetString(ordinal));
                                break;
                            case DataType.Blob:
                                fWriter.WriteBlob((byte[])aDataReader.GetValue(ordinal));
                                break;
                        }
                    }
                }
                curRowIndex++;
            }

            info.EndDataPosition = (int)fWriter.Position;
            info.RecordCount = curRowIndex;
            return curRowIndex;
        }
        protected override int DoEndWriteDataReader(DataForAppend aDataForAppend)
        {
            // The current end position is kept so the writer can return there after backpatching
            // the count. Later elements are appended after this one.
            long endPos = fWriter.Position;
            fWriter.Position = aDataForAppend.CountOfRecordsPosition;
            fWriter.WriteInt32(aDataForAppend.RecordCount, true);
            fWriter.Position = endPos;
            return default;
        }

        protected override void DoWriteDelta(Delta aDelta, bool aDynamicSelect = false)
        {
            // Redundant changes are removed first, so the counts written below match the changes
            // that are actually streamed.
            aDelta.RemoveUnnecessaryChanges();

            BinElementInfo element = new BinElementInfo(aDelta.Name, StreamElementType.Delta, fWriter.Position);
            Elements.Add(element.Key.ToLower(CultureInfo.InvariantCulture), element);

            // In dynamic-select mode a marker is written before the counts. DoReadDelta checks the
            // first byte for vaReduceDelta and steps back one byte when it is absent, so this
            // marker must remain the first thing in the element.
            if (aDynamicSelect)
                fWriter.WriteBoolean(aDynamicSelect);

            // The change count is written twice, here and again before the changes. The reader
            // uses this first copy only to return early when it is 0, and the second copy to drive
            // the loop.
            fWriter.WriteInt32(aDelta.Count, false);

            SchemaField[] loggedFields;
            int[] fieldIdxMap;
            // loggedFields gives the streamed field order. fieldIdxMap[i] is the slot in OldValues
            // and NewValues that holds the value of loggedFields[i].
            GetLoggedDeltaFields(aDelta, out loggedFields, out fieldIdxMap);

            bool oldValIncl, newValIncl;

            int fieldCount = loggedFields.Length;
            fWriter.WriteInt32(fieldCount, false);
            List<string> pkeys = new List<string>();
            bool[] inPK = new bool[fieldCount];
            DataType[] fTypes = new DataType[fieldCount];
            int pkcount = 0;
            int ordinal = 0;
            foreach (SchemaField fld in loggedFields)
            {
                fWriter.WriteString(fld.Name);
                byte dt = (byte)fld.DataType;
                // Each field is written as its name plus a one-byte type. The reader uses that
                // type to skip values of fields that the destination schema lacks.
                fWriter.WriteInt8(dt, false);
                inPK[ordinal] = fld.InPrimaryKey;
                if (fld.InPrimaryKey) pkeys.Add(fld.Name);
                fTypes[ordinal] = fld.DataType;
                ordinal++;
            }

            // Primary key
            fWriter.WriteInt32(pkeys.Count, false);
            // Primary-key names are written for the reader to check only their count. The names
            // themselves are not used when reading.
            foreach (string pkey in pkeys)
                fWriter.WriteString(pkey);


            //Changes
            fWriter.WriteInt32(aDelta.Count, false);
            for (int i = 0; i < aDelta.Count; i++)
            {
                DeltaChange dc = aDelta.get_Changes(i);

                byte ct = (byte)dc.Type;
                // Type and Status are narrowed to a byte and then written as Int32. Enum values
                // above 255 would not survive the round trip.
                fWriter.WriteInt32(ct, false);
                fWriter.WriteInt32(dc.ChangeID, false);
                byte cs = (byte)dc.Status;
                fWriter.WriteInt32(cs, false);
                fWriter.WriteString(dc.Message);
                if (!aDynamicSelect)
                {
                    for (int fld = 0; fld < fieldCount; fld++)
                        fWriter.WriteVariant(dc.OldValues[fieldIdxMap[fld]], fTypes[fld]);
                    for (int fld = 0; fld < fieldCount; fld++)
                        fWriter.WriteVariant(dc.NewValues[fieldIdxMap[fld]], fTypes[fld]);
                }
                else
                {
                    // In dynamic-select mode each change carries two bitmasks, one for old and one
                    // for new values. Only the values whose bit is set follow each mask. Each mask
                    // is (fieldCount + 7) / 8 bytes, so 10 fields take 2 bytes.
                    System.Collections.BitArray includeInStreamOld = new System.Collections.BitArray(fieldCount);
                    System.Collections.BitArray includeInStreamNew = new System.Collections.BitArray(fieldCount);

                    for (int fld = 0; fld < fieldCount; fld++)
                    {
                        int ofs = fieldIdxMap[fld];
                        // The decision depends on whether the field is in the primary key, so key
                        // values can be kept even when the field did not change.
                        NeedIncludeValuesToStream(dc.OldValues[ofs], dc.NewValues[ofs], aDynamicSelect, inPK[fld], out oldValIncl, out newValIncl);
                        includeInStreamOld.Set(fld, oldValIncl);
                        includeInStreamNew.Set(fld, newValIncl);

                    }
                    fWriter.WriteBytes(BitArrayToByteArr(includeInStreamOld));
                    for (int fld = 0; fld < fieldCount; fld++)
                        if (includeInStreamOld.Get(fld))
                            fWriter.WriteVariant(dc.OldValues[fieldIdxMap[fld]], fTypes[fld]);

                    fWriter.WriteBytes(BitArrayToByteArr(includeInStreamNew));
                    for (int fld = 0; fld < fieldCount; fld++)
                        if (includeInStreamNew.Get(fld))
                            fWriter.WriteVariant(dc.NewValues[fieldIdxMap[fld]], fTypes[fld]);
                }
            }
        }
        protected override void DoReadDelta(StreamElementInfo anElement, Delta aDestination)
        {
            fReader.Position = ((BinElementInfo)anElement).Offset;
            Dictionary<string, int> fldNamesIdx = new Dictionary<string,int>();

            // This peeks at the first byte to find the dynamic-select marker. Without the marker,
            // the byte belongs to the row count, so the position steps back.
            BinValueType btm = fReader.ReadTypeId();
            bool dynamicSelect = false;
            if (btm == BinValueType.vaReduceDelta)
            {
                dynamicSelect = true;
                aDestination.IsReduced = true;
            }
            else
                fReader.Position -= 1;

            int rowCount = fReader.ReadInteger(false);
            int fieldsCount = fReader.ReadInteger(false);
            if (fieldsCount < 0)
                throw new DAException("Field count is incorrect");
            // The mask length must match BitArrayToByteArr on the writer side, which is one bit
            // per field rounded up to whole bytes.
            int nullMaskBytesLen = (fieldsCount + 7) / 8;

            List<DataType> unusedFieldList = new List<DataType>();
            List<string> fldList = new List<string>();

            for (int fld = 0; fld < fieldsCount; fld++)
            {
                string fname = fReader.ReadString();
                // Field names must be unique in the stream. A repeated name makes Dictionary.Add
                // throw.
                fldNamesIdx.Add(fname, fld);
                fldList.Add(fname);
                unusedFieldList.Add((DataType)fReader.ReadInteger(false));
            }
            DataType[] unusedFields = unusedFieldList.ToArray();
            string[] flds = fldList.ToArray();
            aDestination.FieldsFilter = flds;
            // reqFieldsIdx maps a stream field to the destination field index. -1 marks a stream
            // field that the destination does not log.
            int[] reqFieldsIdx = new int[fieldsCount];
            for (int i = 0; i < fieldsCount; i++)
                reqFieldsIdx[i] = -1;

            foreach (SchemaField fld in aDestination.Schema.Fields.GetLoggedFields())
            {
                string name = fld.Name;
                int idx;
                if (fldNamesIdx.ContainsKey(name))
                {
                    idx = fldNamesIdx[name];
                    reqFieldsIdx[idx] = fld.Index;
                }
                else
                    aDestination.IsReduced = true;
            }
            int pkCount =  fReader.ReadInteger(false);
            // The stream must have the same number of primary-key fields as the destination
            // schema. The key names are read only to move past them.
            if (pkCount != aDestination.Schema.Fields.PrimaryKeyFieldCount)
                throw new DAException("PrimaryKeyFieldCount is incorrect");
            for (int i=0; i < pkCount; i++)
                fReader.ReadString(); //pk key index



            // When there are no changes, the second count and the change records are not read at
            // all.
            if (rowCount==0)
                return;

            int changesCount = fReader.ReadInteger(false);
            for (int row = 0; row < changesCount; row++)
            {

                int imChType = fReader.ReadInteger(false);
                ChangeType changeType = (ChangeType) imChType;
                int changeId = fReader.ReadInteger(false);
                int imStatus = fReader.ReadInteger(false);
                ChangeStatus stsChange = (ChangeStatus)imStatus;
                string message = fReader.ReadString();
                DeltaChange dc = aDestination.Add(changeId);
                dc.Message = message;
                dc.Status = stsChange;
                dc.Type = changeType;

                if (!dynamicSelect)
                {
                    for (int i = 0; i < fieldsCount; i++)
                    {
                        int dest = reqFieldsIdx[i];
                        if (dest >= 0)
                            dc.OldValues[dest] = fReader.ReadVariant(aDestination.get_FieldTypes(dest));
                        else
                            fReader.ReadVariant(unusedFields[i]);
                    }
                    for (int i = 0; i < fieldsCount; i++)
                    {
                        int dest = reqFieldsIdx[i];
                        if (dest >= 0)
                            dc.NewValues[dest] = fReader.ReadVariant(aDestination.get_FieldTypes(dest));
                        else
                            fReader.ReadVariant(unusedFields[i]);
                    }
                }
                else
                {
                    byte[] bytes = fReader.ReadBytes(nullMaskBytesLen);
                    System.Collections.BitArray a = new System.Collections.BitArray(bytes);
                    for (int i = 0; i < fieldsCount; i++)
                        if (a.Get(i))
                        {
                            int dest = reqFieldsIdx[i];
                            if (dest >= 0)
                                dc.OldValues[dest] = fReader.ReadVariant(aDestination.get_FieldTypes(dest));
                            else
                                fReader.ReadVariant(unusedFields[i]);
                        }


                    // The new-values mask is read the same way as the old-values mask. It starts
                    // straight after the last old value selected by the first mask.
                    bytes = fReader.Reader.ReadBytes(nullMaskBytesLen);
                    a = new System.Collections.BitArray(bytes);
                    for (int i = 0; i < fieldsCount; i++)
                        if (a.Get(i))
                        {
                            int dest = reqFieldsIdx[i];
                            if (dest >= 0)
                                dc.NewValues[dest] = fReader.ReadVariant(aDestination.get_FieldTypes(dest));
                            else
                                fReader.ReadVariant(unusedFields[i]);
                        }

                }
            }
        }
        protected override void DoReadDataTable(StreamElementInfo anElement, DataTable aDestination, bool ApplySchema = false, bool LoadRecords = true)
        {
            fReader.Position = ((BinElementInfo)anElement).Offset;
            bool hasSchema = fReader.ReadBoolean();

            // This is the position past the schema, or 0 when no schema was written. In both cases
            // the record count comes next.
            long schemaOfs = fReader.ReadInteger(true);

            if (ApplySchema)
            {
                if (!hasSchema)
                    throw new DAException(Properties.Resources.err_NoSchemaForTable, anElement.Name);
                SchemaDataTable table = ReadDataTableSchema(anElement.Name);
                table.Name = aDestination.TableName;
                DataSetUtils.ApplyDataTableSchema(aDestination, table);
                // Reading the schema moves the reader, so it jumps back to the record-count slot.
                fReader.Position = schemaOfs;
            }
            else
                if (schemaOfs > 0) fReader.Position = schemaOfs;

            if (LoadRecords)
            {
                long recordsCount = fReader.ReadInteger(true);
                if (recordsCount <= 0) return;
                for (int i = 0; i < recordsCount; i++)
                {
                    DataRow row = aDestination.NewRow();
                    int idx = 0;
                    // Columns are consumed in the destination's order, one stored value per
                    // non-expression column. That order must match the field order the writer
                    // used, with expression columns in the place of skipped calculated fields.
                    foreach (DataColumn col in aDestination.Columns)
                    {
                        if ((col.Expression?.Length ?? 0) != 0)
                        {
                            idx++;
                            continue;
                        }
                        object val = null;
                        DataType dt = (DataType)fReader.ReadInteger(false);
                        switch (dt)
                        {
                            // A null stays as the row's default value, and no payload follows in
                            // the stream.
                            case DataType.Unknown:
                                idx++;
                                continue;
                            case DataType.WideString:
                            case DataType.WideMemo:
                            case DataType.FixedWideChar:
                                val = fReader.ReadString();
                                break;
                            case DataType.String:
                            case DataType.FixedChar:
                                val = fReader.ReadString();
                                break;
                            case DataType.DateTime:
                                val = fReader.ReadDateTime();
                                break;
                            case DataType.Float:
                                val = fReader.ReadDouble();
                                break;
                            case DataType.SingleFloat:
                                val = fReader.ReadSingle();
                                break;
                            case DataType.Currency:
                                val = fReader.ReadCurrency();
                                break;
                            case DataType.AutoInc:
                            case DataType.Integer:
                                val = fReader.ReadInteger(false);
                                break;
                            case DataType.LargeInt:
                            case DataType.LargeAutoInc:
                                val = fReader.ReadInt64();
                                break;
                            case DataType.Boolean:
                                val = fReader.ReadBoolean();
                                break;
                            case DataType.Memo:
                                val = fReader.ReadString();
                                break;
                            case DataType.Blob:
                                val = fReader.ReadBlob();
                                break;
                            case DataType.Byte:
                                val = fReader.ReadInteger(false);
                                break;
                            case DataType.ShortInt:
                                val = fReader.ReadInteger(false);
                                break;
                            case DataType.Word:
                                val = fReader.ReadInteger(false);
                                break;
                            case DataType.SmallInt:
                                val = fReader.ReadInteger(false);
                                break;
                            case DataType.Cardinal:
                                val = (uint)fReader.ReadInteger(false);
                                break;
                            case DataType.LargeUInt:
                                val = fReader.ReadInt64();
                                break;
                            case DataType.Guid:
                                val = new Guid(fReader.ReadBytes(16));
                                break;
                            case DataType.Xml:
                                // XmlResolver is set to null so that parsing does not fetch
                                // external resources. The value stored in the row is the document
                                // element, not the document.
                                val = new XmlDocument();
                                (val as XmlDocument).XmlResolver = null;
                                (val as XmlDocument).LoadXml(fReader.ReadString());
                                val = (val as XmlDocument).DocumentElement;
                                break;
                            case DataType.Decimal:
                                {
                                    int[] vals = new int[4];
                                    vals[0] = fReader.ReadInteger(true);
                                    vals[1] = fReader.ReadInteger(true);
                                    vals[2] = fReader.ReadInteger(true);
                                    vals[3] = fReader.ReadInteger(true);
                                    val = new decimal(vals);
                                    break;
                                }
                        }
                        if (val != null)
                            row[idx] = val;
                        idx++;
                    }
                    aDestination.Rows.Add(row);
                    // AcceptChanges marks the loaded rows as Unchanged, so they do not show up as
                    // pending inserts.
                    row.AcceptChanges();
                }
            }
        }

        protected override void DoWriteDataTableSchema(SchemaDataTable table, string[] fields)
        {
            // A null or empty fields array means every field is written. Otherwise only names that
            // match ignoring case are kept.
            bool filterFields = (fields?.Length ?? 0) > 0;
            List<SchemaField> schFlds = new List<SchemaField>(fields?.Length ?? 0);
            foreach (SchemaField fld in table.Fields)
            {
                if (filterFields)
                {
                    bool find = false;
                    for (int i = 0; i < fields.Length; i++)
                    {
                        if (string.Equals(fld.Name, fields[i], StringComparison.OrdinalIgnoreCase))
                        {
                            find = true;
                            break;
                        }
                    }
                    if (!find)
                        continue;
                }
                schFlds.Add(fld);
            }
            Type type = typeof(SchemaField);
            var propsInfo = type.GetProperties();
            // The schema header is written as a vaInt8 value followed by vaCollection.
            // DoReadDataTableSchema reads that value as a count and only needs it to be
            // non-negative.
            fWriter.WriteInt8((byte)BinValueType.vaInt8, true);
            fWriter.WriteInt8(2, true);
            fWriter.WriteInt8((byte)BinValueType.vaCollection, true);
            for (int i = 0; i < schFlds.Count; i++)
            {
                // Each field is written as vaList, then name/value property pairs, then vaNull.
                // After the last field another vaNull closes the collection.
                fWriter.WriteInt8((byte)BinValueType.vaList, true);
                SchemaField fld = schFlds[i];
                #region write field props
                foreach (PropertyInfo pi in propsInfo ?? new PropertyInfo[] { })
                {
                    // These properties are never streamed. The reader leaves them at their
                    // defaults when it rebuilds the field.
                    if (Array.IndexOf(new string[] { "CustomAttributes", "Expression", "ServerCalculated", "NameChangeNotification" }, pi.Name) != -1)
                        continue;
                    var v = pi.GetValue(fld, null);
                    var pt = pi.PropertyType;

                    if (pt == typeof(string))
                    {
                        WriteProp(pi.Name);
                        if (v == null)
                            fWriter.WriteString(string.Empty);
                        else
                            fWriter.WriteString(v.ToString());
                    }
                    else if (pt == typeof(ushort) || pt == typeof(uint) || pt == typeof(int))
                    {
                        WriteProp(pi.Name);
                        // ushort, uint and int properties are all stored as Int32, so uint values
                        // above Int32.MaxValue make Convert.ToInt32 throw.
                        fWriter.WriteInt32(Convert.ToInt32(v), false);
                    }
                    else if (pt == typeof(bool))
                    {
                        WriteProp(pi.Name);
                        if ((bool)v)
                            fWriter.WriteInt8((byte)BinValueType.vaTrue, true);
                        else
                            fWriter.WriteInt8((byte)BinValueType.vaFalse, true);
                    }
                    else if (pi.PropertyType.IsEnum)
                    {
                        WriteProp(pi.Name);
                        // Enum values are stored as their name with a prefix, such as "dat" for
                        // DataType. The reader passes the whole text to the XML deserializer,
                        // which expects these prefixed names.
                        fWriter.WriteInt8((byte)BinValueType.vaEnum, true);
                        if (pi.Name == "DataType")
                            WriteProp("dat" + v.ToString());
                        else if (pi.Name == "BlobType")
                            WriteProp("dabt" + v.ToString());
                        else if (pi.Name == "Alignment")
                            WriteProp("ta" + v.ToString());
                    }
                }
                #endregion
                fWriter.WriteInt8((byte)BinValueType.vaNull, true);
            }
            fWriter.WriteInt8((byte)BinValueType.vaNull, true);
            // The parameter count is written as 0, so the reader finds no parameters after the
            // fields.
            fWriter.WriteInt32(0, false);
        }

        protected override SchemaDataTable DoReadDataTableSchema(string tableName)
        {
            AdvancedXmlSerializer ser = new AdvancedXmlSerializer();
            // The key format "t#" plus the table name has to match how Elements keys are formed
            // for tables, in lower case.
            string key = string.Format("t#{0}", tableName).ToLower(CultureInfo.InvariantCulture);
            if (!Elements.ContainsKey(key))
                throw new DAException(Properties.Resources.err_CannotFindTableInDataPacket, tableName);

            StreamElementInfo element = Elements[key];
            fReader.Position = ((BinElementInfo) element).Offset;
            bool hasSchema = fReader.ReadBoolean();
            int schSize = fReader.ReadInteger(true);
            
            if (!hasSchema)
                return null;

            XmlDocument doc = new XmlDocument();
            XmlNode node;
            SchemaField field;
            SchemaParameter param;
            SchemaDataTable table = new SchemaDataTable();
            table.Name = tableName;

            #region read data table schema
            int count = fReader.ReadInteger(false);
            // A zero field count still reads the collection markers, because the writer always
            // emits them, even for a table with no fields.
            if (count >= 0)
            {
                ReadVaCollection();
                while (!ReadTableEnd())
                {
                    ReadVaList();
                    doc.RemoveAll();
                    // Each field's properties are collected as child nodes of a scratch XML root.
                    // The serializer then fills the new field from that node.
                    node = DOMHelper.AddRootNode(doc, "xxx");
                    while (!ReadTableEnd())
                    {
                        // A property name has a one-byte length, as written by WriteProp, so names
                        // can be at most 255 chars.
                        byte strLen = fReader.ReadValue();
                        string pName = new string(fReader.ReadChars(strLen));
                        BinValueType typeOf = (BinValueType)fReader.ReadValue();
                        string strVal;
                        if (typeOf == BinValueType.vaEnum)
                        {
                            int enWriteLen = fReader.ReadValue();
                            strVal = new string(fReader.ReadChars(enWriteLen));
                        }
                        else
                        {
                            // Anything other than an enum is a typed value. The type byte just
                            // read belongs to that value, so the reader steps back and lets
                            // ReadVariant decode it.
                            fReader.Position -= 1;
                            strVal = Convert.ToString(fReader.ReadVariant(DataType.Unknown));
                            //account for previous bug that causes writing of -1 for no reason
                            if (strVal == "-1")
                                strVal = "0";
                        }
                        DOMHelper.AddChildNode(node, pName, strVal);
                    }
                    ReadTableEof();
                    // The placeholder name is expected to be replaced during deserialization by
                    // the Name property read from the stream.
                    field = table.Fields.Add("Field" + table.Fields.Count);
                    ser.Deserialize(field, node);
                }
                ReadTableEof();
            }
            #endregion

            count = fReader.ReadInteger(false);
            #region read search param schema
            if (count > 0)
            {
                ReadVaCollection();
                while (!ReadTableEnd())
                {
                    ReadVaList();
                    doc.RemoveAll();
                    node = DOMHelper.AddRootNode(doc, "xxx");
                    while (!ReadTableEnd())
                    {
                        byte strLen = fReader.ReadValue();
                        string pName = new string(fReader.ReadChars(strLen));
                        BinValueType typeOf = (BinValueType)fReader.ReadValue();
                        string strVal;
                        if (typeOf == BinValueType.vaEnum)
                        {
                            int enWriteLen = fReader.ReadValue();
                            strVal = new string(fReader.ReadChars(enWriteLen));
                        }
                        else
                        {
                            fReader.Position -= 1;
                            strVal = Convert.ToString(fReader.ReadVariant(DataType.Unknown));
                        }
                        DOMHelper.AddChildNode(node, pName, strVal);
                    }
                    ReadTableEof();
                    param = table.Parameters.Add("Param" + table.Fields.Count);
                    ser.Deserialize(param, node);
                }
                ReadTableEof();
            }
            #endregion

            return table;
        }

        #endregion


        private byte[] BitArrayToByteArr(BitArray a)
        {
            // This rounds up to whole bytes, for example 9 bits to 2 bytes. CopyTo packs bit 0
            // into the low bit of the first byte.
            int byteCount = (a.Length + 7) / 8;
            byte[] result = new byte[byteCount];
            a.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// With resetPosition true this is a peek that leaves the reader on the type byte. With
        /// false the byte is consumed.
        /// </summary>
        BinValueType ReadBinTypeAndRestorePosition(bool resetPosition)
        {
            BinValueType type = (BinValueType)fReader.ReadValue();
            if (resetPosition)
                fReader.Position = fReader.Position - 1;
            return type;
        }
        bool ReadTableEnd()
        {
            // This only peeks, so the caller can still read the terminator with ReadTableEof.
            return ReadBinTypeAndRestorePosition(true) == BinValueType.vaNull;
        }

        private void ReadVaCollection()
        {
            if (ReadBinTypeAndRestorePosition(false) != BinValueType.vaCollection)
                throw new Exception("Collection read error: vaCollection marker expected.");
        }

        private void ReadVaList()
        {
            if (ReadBinTypeAndRestorePosition(false) != BinValueType.vaList)
                throw new Exception("Collection read error: vaList marker expected.");
        }

        private void ReadTableEof()
        {
            if (ReadBinTypeAndRestorePosition(false) != BinValueType.vaNull)
                throw new Exception("Collection read error");
        }

        void WriteProp(string value)
        {
            // The length is truncated to one byte, so names longer than 255 chars would be cut
            // off.
            fWriter.WriteInt8((byte)value.Length, true);
            fWriter.WriteChars(value.ToCharArray());
        }

        bool Find(string[] arr, string item) 
        {
            foreach (string s in arr) 
            {
                if (string.Equals(s, item, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        bool Contain(string[] arr, string item) 
        {
            foreach (string s in arr) 
            {
                if (string.Equals(s, item, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        #region DataReader

        /// <summary>
        /// The reader reads rows straight from the streamer's shared reader. Nothing else may move
        /// that reader between Read calls, or the next row is decoded from the wrong position.
        /// </summary>
        protected class BinDataReader : DataStreamer.DataReader
        {
            BinDataStreamer fInstance;
            int fRowCount;
            int fRowIndex;
            object[] fItems;
            SchemaDataTable fSchema;

            protected object GetItem(int index)
            {
                if (fInstance == null)
                    throw new ObjectDisposedException("BinDataStreamer.DataReader");
                // Values are only available after a successful Read. Before the first Read,
                // fRowIndex is -1 and access throws.
                if (fRowIndex < 0 || fRowIndex >= fRowCount)
                    throw new IndexOutOfRangeException();
                return fItems[index];
            }

            public BinDataReader(BinDataStreamer aInstance, SchemaDataTable aSchema, int aRowCount)
                : base()
            {
                fInstance = aInstance;
                fSchema = aSchema;
                fRowCount = aRowCount;
                fRowIndex = -1;
                fItems = new object[fSchema.Fields.Count];
            }
            #region IDataReader members
            public override object this[int index]
            {
                get { return GetItem(index); }
            }
            public override object this[string name]
            {
                get
                {
                    return GetItem(GetOrdinal(name));
                }
            }
            public override bool Read()
            {
                // fRowCount comes from the element's stored record count. Read stops there and
                // never looks for the end of the stream.
                if (fRowIndex + 1 >= fRowCount)
                    return false;
                fRowIndex++;
                for (int i = 0; i < fSchema.Fields.Count; i++)
                {
                    SchemaField f = fSchema.Fields[i];
                    // Calculated fields have no stored value and stay null. This matches the
                    // writer, which skips them.
                    if (f.Calculated)
                        continue;
                    object value = null;
                    // The stored type byte is used to decode each value. Unknown means null with
                    // no payload.
                    DataType dt = (DataType)fInstance.fReader.ReadInteger(false);
                    switch (dt)
                    {
                        case DataType.Unknown:
                            value = null;
                            break;
                        case DataType.String:
                        case DataType.Memo:
                        case DataType.WideString:
                        case DataType.WideMemo:
                        case DataType.FixedChar:
                        case DataType.FixedWideChar:
                            value = fInstance.fReader.ReadString();
                            break;
                        case DataType.DateTime:
                            value = fInstance.fReader.ReadDateTime();
                            break;
                        case DataType.Float:
                            value = fInstance.fReader.ReadDouble();
                            break;
                        case DataType.SingleFloat:
                            value = fInstance.fReader.ReadSingle();
                            break;
                        case DataType.Currency:
                            value = fInstance.fReader.ReadCurrency();
                            break;
                        case DataType.AutoInc:
                        case DataType.Integer:
                        case DataType.Byte:
                        case DataType.ShortInt:
                        case DataType.Word:
                        case DataType.SmallInt:
                            value = fInstance.fReader.ReadInteger(false);
                            break;
                        case DataType.LargeInt:
                        case DataType.LargeAutoInc:
                        case DataType.LargeUInt:
                            value = fInstance.fReader.ReadInt64();
                            break;
                        case DataType.Boolean:
                            value = fInstance.fReader.ReadBoolean();
                            break;
                        case DataType.Blob:
                            value = fInstance.fReader.ReadBlob();
                            break;
                        case DataType.Cardinal:
                            value = (uint)fInstance.fReader.ReadInteger(false);
                            break;
                        case DataType.Decimal:
                            {
                                int[] vals = new int[4];
                                vals[0] = fInstance.fReader.ReadInteger(true);
                                vals[1] = fInstance.fReader.ReadInteger(true);
                                vals[2] = fInstance.fReader.ReadInteger(true);
                                vals[3] = fInstance.fReader.ReadInteger(true);
                                value = new decimal(vals);
                                break;
                            }
                        case DataType.Xml:
                            {
                                value = new XmlDocument();
                                (value as XmlDocument).XmlResolver = null;
                                (value as XmlDocument).LoadXml(fInstance.fReader.ReadString());
                                value = (value as XmlDocument).DocumentElement;
                                break;
                            }
                        case DataType.Guid:
                            value = new Guid(fInstance.fReader.ReadBytes(16));
                            break;
                    }
                    fItems[i] = value;
                }
                return true;
            }
            public override int GetOrdinal(string name)
            {
                return fSchema.Fields.IndexOfName(name);
            }
            public override string GetName(int i)
            {
                return fSchema.Fields[i].Name;
            }
            public override Type GetFieldType(int i)
            {
                return FieldUtils.DataTypeToType(fSchema.Fields[i].DataType);
            }
            public override string GetDataTypeName(int i)
            {
                return fSchema.Fields[i].DataType.ToString();
            }
            public override int FieldCount
            {
                // FieldCount includes calculated fields because fItems has one slot per schema
                // field.
                get { return fItems.Length; }
            }
            public override bool IsClosed
            {
                get { return fInstance == null; }
            }
            /// <summary>
            /// Close only detaches from the streamer. GetItem then throws ObjectDisposedException,
            /// and the stream position is left where it is.
            /// </summary>
            public override void Close()
            {
                fInstance = null;
            }

            #endregion

        }

        #endregion

        /// <summary>
        /// DoGetDataReader throws for an element without a schema, so callers must write the schema
        /// along with the data.
        /// </summary>
        public override bool DataReaderNeedsSchema { get { return true; } }


        public BinDataStreamer() : base() { }
        public BinDataStreamer(IContainer container) : base(container) { }
        public BinDataStreamer(object source, StreamerInitialization mode) : base(source, mode) { }

        public override StreamType StreamType { get { return StreamType.Binary; } }
    }

}
