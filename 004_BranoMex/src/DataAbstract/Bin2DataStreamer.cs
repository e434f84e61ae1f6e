/*
 * Reads and writes a seekable binary data packet that holds datasets, deltas and table schemas as
 * named elements. Writing starts with InternalInitializeStreamer in write mode, which emits an
 * eight-character signature and a zero offset. Each dataset or delta is then appended and
 * registered in Elements, and InternalFinalizeStreamer writes the element table at the end and
 * patches its offset into the header. Reading validates the signature and jumps to that table to
 * fill Elements; it then seeks to an element's offset to load it into a DataTable, a Delta, a
 * schema or a forward-only Bin2DataReader. Rows are stored as a null bitmask followed by only the
 * non-null values, and counts and offsets that are not known in advance are reserved as zeros and
 * filled in later by seeking back.
 */
namespace BranoMex.DataAbstract
{
    #region Using directives
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using BranoMex.DataAbstract.Schema;
    using BranoMex.DataAbstract.Collections;
    using BranoMex.DataAbstract.Xml;
    using BranoMex.Common.Xml;
    using BranoMex.SDK.Helpers;
    using System.Globalization;
    #endregion


    /// <summary>
    /// Format streamer over a single stream whose mode is chosen at initialization: each
    /// initialization sets one of fReader and fWriter and clears the other, so read methods need a
    /// read mode and write methods need write mode.
    /// </summary>
    [ToolboxBitmap(typeof(DataStreamer), "Glyphs.DataStreamer.bmp")]
    public class Bin2DataStreamer : DataStreamer
    {
        /// <summary>
        /// Set in the read modes and null in write mode; Bin2DataReader and every read method move
        /// this one shared reader.
        /// </summary>
        protected Bin2StreamReader fReader;
        /// <summary>
        /// Set in write mode and null in the read modes; the write methods seek it back and forth
        /// to patch reserved slots.
        /// </summary>
        protected Bin2StreamWriter fWriter;
        /// <summary>
        /// Stream position of the four-byte element-table offset in the header; set when writing
        /// starts and patched by InternalFinalizeStreamer.
        /// </summary>
        protected long fElementTableOfsPos;
        /// <summary>
        /// When true, deltas are written reduced; InternalWriteDelta turns it on for dynamic
        /// selects and never turns it off, and InternalReadDelta overwrites it with the flag found
        /// in the stream.
        /// </summary>
        private bool fSendReducedDelta;
        /// <summary>
        /// Encoding handed to the reader or writer when InternalInitializeStreamer creates it, so a
        /// change made after initialization does not reach the current reader or writer.
        /// </summary>
        private Encoding fDefaultStringEncoding = BinHelpers.DefaultStringEncoding;
        /// <summary>
        /// Kept only in the read modes, so that ReadCount can bound counts by the bytes left in the
        /// stream.
        /// </summary>
        private System.IO.Stream fDataStream;

        /// <summary>
        /// Eight characters written first by a writer and compared one by one by ValidateSignature
        /// before anything else is read.
        /// </summary>
        internal static readonly char[] DABinSignature = new char[] { 'D', 'A', 'B', 'I', 'N', '2', '0', '0' };

        #region Reader

        /// <summary>
        /// Forward-only reader over one dataset element; it pulls each row from the owner's shared
        /// fReader at its current position, so rows read correctly only while no other call moves
        /// that reader between Read calls.
        /// </summary>
        protected class Bin2DataReader : DataReader
        {
            protected Bin2DataStreamer fOwner;


            /// <summary>
            /// Bytes of null bitmask before each row, one bit per field rounded up: 10 fields give
            /// (10+7)/8 = 2 bytes and 0 fields give 0.
            /// </summary>
            protected int fBitmaskSize;
            /// <summary>
            /// Starts at -1, before the first row; each successful Read moves it forward by one.
            /// </summary>
            protected int fRowIndex;
            protected int fRowCount;

            protected FieldInfo[] fFieldInfo;
            /// <summary>
            /// Values of the current row, reused for every row and overwritten by Read.
            /// </summary>
            protected object[] fValues;

            /// <summary>
            /// Throws once Close has cleared the owner, and also before the first Read or after the
            /// last row, so values come back only for a row that Read has loaded.
            /// </summary>
            protected object GetItem(int index)
            {
                if (fOwner == null)
                    throw new ObjectDisposedException("BinDataStreamer.DataReader");
                if ((fRowIndex < 0) || (fRowIndex >= fRowCount))
                    throw new IndexOutOfRangeException();
                return fValues[index];
            }

            /// <summary>
            /// A null fieldInfo counts as zero fields, which gives an empty bitmask and an empty
            /// value array.
            /// </summary>
            public Bin2DataReader(Bin2DataStreamer owner, int rowCount, FieldInfo[] fieldInfo)
            {
                int fieldCount = fieldInfo != null ? fieldInfo.Length : 0;
                fBitmaskSize = (fieldCount + 7)/8;
                fFieldInfo = fieldInfo;
                fRowCount = rowCount;
                fRowIndex = -1;
                fValues = new object[fieldCount];
                fOwner = owner;
            }

            public override object this[int index]
            {
                get { return GetItem(index); }
            }

            public override object this[string name]
            {
                get { return GetItem(GetOrdinal(name)); }
            }

            public override int FieldCount
            {
                get
                {
                    return fFieldInfo != null ? fFieldInfo.Length : 0;
                }
            }

            public override bool IsClosed
            {
                get { return fOwner == null; }
            }

            /// <summary>
            /// Consumes one row from the stream: the bitmask bytes, then one value for each field
            /// whose bit is clear, in field order. Returns false without reading anything once
            /// fRowCount rows have been read.
            /// </summary>
            public override bool Read()
            {
                if (fRowIndex + 1 >= fRowCount)
                    return false;
                fRowIndex++;

                // A BitArray built over the raw bytes takes bit i from byte i/8 at position i%8,
                // matching how BitMaskToByteArray packed it; a set bit means the field was written
                // as null and has no value bytes.
                BitArray nullValues = new BitArray(fOwner.fReader.ReadBytes(fBitmaskSize));
                int len = fFieldInfo != null ? fFieldInfo.Length : 0;
                // Fields of Unknown type consume no bytes and are returned as null, like fields
                // whose null bit is set.
                for (int i = 0; i < len; i++)
                    if (nullValues.Get(i))
                        fValues[i] = null;
                    else if (fFieldInfo[i].FieldDataType == DataType.Unknown)
                        fValues[i] = null;
                    else
                        fValues[i] = fOwner.fReader.ReadVariant(fFieldInfo[i].FieldDataType);

                return true;
            }

            public override string GetDataTypeName(Int32 i)
            {
                return fFieldInfo[i].FieldDataType.ToString();
            }

            public override Type GetFieldType(Int32 i)
            {
                return FieldUtils.DataTypeToType(fFieldInfo[i].FieldDataType);
            }

            /// <summary>
            /// Compares field names case-insensitively and returns the first match, or -1 when no
            /// field has that name.
            /// </summary>
            public override Int32 GetOrdinal(String name)
            {
                int len = fFieldInfo != null ? fFieldInfo.Length : 0;
                for (int i = 0; i < len; i++)
                    if (String.Equals(fFieldInfo[i].FieldName, name, StringComparison.OrdinalIgnoreCase))
                        return i;
                return -1;
            }

            public override String GetName(Int32 i)
            {
                return fFieldInfo[i].FieldName;
            }

            /// <summary>
            /// Only detaches from the owner, which makes IsClosed true and makes GetItem throw; the
            /// shared stream is not moved.
            /// </summary>
            public override void Close()
            {
                fOwner = null;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads eight characters and throws a DAException showing both strings if fewer arrive or
        /// if any character differs.
        /// </summary>
        private static void ValidateSignature(Bin2StreamReader reader)
        {
            char[] signature = reader.ReadChars(8);
            if (signature.Length != 8)
                throw new DAException("Invalid signature in stream: \"{0}\", but expected \"{1}\"", new string(signature), new string(DABinSignature));
            for (int i = 0; i < 8; i++)
                if (signature[i] != DABinSignature[i])
                    throw new DAException("Invalid signature in stream: \"{0}\", but expected \"{1}\"", new string(signature), new string(DABinSignature));
        }

        /// <summary>
        /// Reads an Int32 count and rejects a negative value or, in read mode, a value larger than
        /// the bytes left after it, so a corrupt count fails before arrays of that size are
        /// allocated; with 20 bytes left, a count of 1000 is rejected.
        /// </summary>
        private int ReadCount()
        {
            int value = fReader.ReadInt32();
            if ((value < 0) || (fDataStream != null && value > fDataStream.Length - fDataStream.Position))
                throw new DAException("Invalid item count in stream: {0}", value);
            return value;
        }

        /// <summary>
        /// Packs the bits into (Length+7)/8 bytes, least significant bit first within each byte: 10
        /// bits give 2 bytes with bit 9 in bit 1 of the second byte, and an empty array gives no
        /// bytes.
        /// </summary>
        private static byte[] BitMaskToByteArray(BitArray source)
        {
            int count = (source.Length + 7)/8;
            byte[] result = new byte[count];
            source.CopyTo(result, 0);
            return result;
        }

        #endregion

        /// <summary>
        /// Seeking is required because reading jumps to element offsets and writing patches
        /// reserved slots. Read starts at the stream's current position, while ReadFromBeginning
        /// first moves to position 0.
        /// </summary>
        protected override void InternalInitializeStreamer(System.IO.Stream dataStream, StreamerInitialization mode)
        {
            if (!dataStream.CanSeek)
                throw new DAException("Provided data stream doesn't allow seek operations and cannot be used");

            if (mode == StreamerInitialization.ReadFromBeginning)
                dataStream.Seek(0, System.IO.SeekOrigin.Begin);

            switch (mode)
            {
                case StreamerInitialization.Read:
                case StreamerInitialization.ReadFromBeginning:
                    // From here on only the read methods can work, since the writer is null.
                    fWriter = null; fReader = new Bin2StreamReader(dataStream, fDefaultStringEncoding);
                    fDataStream = dataStream;
                    ValidateSignature(fReader);
                    // Header offset of the element table; it must lie within the stream length or
                    // initialization throws.
                    int ofs = fReader.ReadInt32();
                    if ((ofs < 0) || (ofs > dataStream.Length))
                        throw new DAException("Invalid element table offset in stream: {0}", ofs);
                    // The position after the header is saved before jumping to the element table
                    // and restored after the table is read, leaving the reader where element data
                    // begins.
                    fReader.SavePosition();
                    dataStream.Position = ofs;
                    int cnt = ReadCount();
                    for (int i = 1; i <= cnt; i++)
                    {
                        Bin2ElementInfo elem = new Bin2ElementInfo(fReader, null);
                        // Elements is a dictionary, so a repeated key in the table makes Add
                        // throw.
                        Elements.Add(elem.Key, elem);
                    }
                    fReader.RestorePosition();
                    break;
                case StreamerInitialization.Write:
                    fReader = null; fWriter = new Bin2StreamWriter(dataStream, fDefaultStringEncoding);
                    fWriter.WriteChars(DABinSignature);
                    // Remembers where the table offset goes and writes zero there for now;
                    // InternalFinalizeStreamer overwrites it with the real offset.
                    fElementTableOfsPos = fWriter.Position;
                    fWriter.WriteInt32(0);
                    break;
            }
        }

        /// <summary>
        /// Acts only in write mode: appends the element count and each element's entry after all
        /// data, then seeks back to the header and writes the table's start position. Positions are
        /// cast to Int32, so offsets must fit in an Int32. Elements written after this call would
        /// not appear in the table.
        /// </summary>
        protected override void InternalFinalizeStreamer()
        {
            if (InitializationMode != StreamerInitialization.Write)
                return;
            int ofs = (int)fWriter.Position;
            fWriter.WriteInt32(Elements.Count);
            Dictionary<string, StreamElementInfo>.ValueCollection values = Elements.Values;
            if (values != null)
                foreach (StreamElementInfo i in values)
                    i.Write(fWriter);
            // Seeks back into the header; afterwards the writer sits just past the patched offset.
            fWriter.Position = fElementTableOfsPos;
            fWriter.WriteInt32(ofs);
        }


        /// <summary>
        /// Writes the whole reader as one dataset element, with no field filter and no column
        /// mapping.
        /// </summary>
        protected override void InternalWriteDataReader(IDataReader reader, SchemaDataTable tableSchema, int maxRecords, bool includeSchema)
        {
            InternalWriteDataReader(reader, tableSchema, null, maxRecords, includeSchema, null);
        }

        /// <summary>
        /// Runs the three append steps in their required order: Begin writes the header and field
        /// list, Data writes the rows with no union source, and End patches the row count.
        /// </summary>
        protected override void InternalWriteDataReader(IDataReader reader, SchemaDataTable tableSchema, string[] fields, int maxRecords, bool includeSchema, SchemaColumnMappingCollection columnMapping)
        {
            DataForAppend data = InternalBeginWriteDataReader(tableSchema, fields, maxRecords, includeSchema);
            InternalWriteDataReaderData(reader, columnMapping, data, -1);
            InternalEndWriteDataReader(data);
        }

        protected override DataForAppend InternalBeginWriteDataReader(SchemaDataTable tableSchema, string[] fields, int maxRecords, bool includeSchema)
        {
            if (tableSchema is SchemaUnionDataTable)
            {
                SchemaField f = tableSchema.Fields.FindItem("@SourceTable");
                if (f == null)
                {
                    f = tableSchema.Fields.Add("@SourceTable");
                    f.DataType = DataType.Integer;
                    f.InPrimaryKey = true;
                    f.ServerAutoRefresh = true;
                }

            }
            // The element's offset is the current writer position, so InternalGetDataReader and
            // InternalReadDataTable can seek straight here; registering the same key twice throws.
            Bin2ElementInfo elem = new Bin2ElementInfo(tableSchema.Name, StreamElementType.Dataset, fWriter.Position, null);
            Elements.Add(elem.Key, elem);

            // Element layout: schema flag, Int32 end-of-schema offset, optional schema, Int32 row
            // count, field list, then rows.
            fWriter.WriteBoolean(includeSchema);
            long offsetSchema = fWriter.Position;
            // Left as zero when no schema is written; readers treat zero as nothing to skip.
            fWriter.WriteInt32(0);
            if (includeSchema)
            {
                InternalWriteDataTableSchema(tableSchema, fields);
                long ofs = fWriter.Position;
                fWriter.Position = offsetSchema;
                // Patches the end-of-schema position into its slot, then returns to the end to
                // keep writing.
                fWriter.WriteInt32((int)ofs);
                fWriter.Position = ofs;
            }

            // The row count is unknown until all rows are written, so a zero is reserved here and
            // its position is handed to InternalEndWriteDataReader.
            long offsetCount = fWriter.Position;
            fWriter.WriteInt32(0);

            List<FieldInfo> fieldInfo = new List<FieldInfo>();

            // Builds the stored field list from the schema, skipping calculated fields and, when a
            // non-empty filter is given, fields not named in it; MapToFieldIndex starts as the
            // schema index and is remapped to reader columns by each data call.
            for (int i = 0; i < tableSchema.Fields.Count; i++)
            {
                SchemaField f = tableSchema.Fields[i];
                if (f.Calculated)
                    continue;
                if ((fields != null) && (fields.Length > 0) && (!DataStreamer.ItemExistInArray(fields, f.Name)))
                    continue;
                FieldInfo fi = new FieldInfo();
                fi.FieldName = f.Name;
                fi.FieldDataType = f.DataType;
                fi.FieldSize = f.Size;
                fi.MapToFieldIndex = i;
                fieldInfo.Add(fi);
            }


            // Each field is stored as a nullable name, one DataType byte and an Int32 size; the
            // readers rebuild FieldInfo in exactly this order.
            fWriter.WriteInt32(fieldInfo.Count);
            if (fieldInfo != null)
                foreach (FieldInfo di in fieldInfo)
                {
                    fWriter.WriteNullableString(di.FieldName);
                    fWriter.WriteByte((byte)di.FieldDataType);
                    fWriter.WriteInt32(di.FieldSize);
                }

            DataForAppend result = new DataForAppend();
            result.TableSchema = tableSchema;
            result.CountOfRecordsPosition = (int)offsetCount;
            result.RecordCount = 0;
            result.MaxRowCount = maxRecords;
            // Rows start here; each later data call resumes from this position.
            result.EndDataPosition = (int)fWriter.Position;
            result.FieldsInfo = fieldInfo.ToArray();
            return result;
        }

        /// <summary>
        /// Seeks back to the reserved count slot, writes the total gathered by the data calls and
        /// returns to the end, so the writer is ready for the next element.
        /// </summary>
        protected override int InternalEndWriteDataReader(DataForAppend data)
        {
            long endData = fWriter.Position;
            fWriter.Position = data.CountOfRecordsPosition;
            fWriter.WriteInt32(data.RecordCount);
            fWriter.Position = endData;
            return 0;
        }

        /// <summary>
        /// Appends rows from one reader to an open dataset element and returns the running row
        /// total. It can be called several times, such as once per union source, because it resumes
        /// at EndDataPosition and continues from RecordCount.
        /// </summary>
        protected override int InternalWriteDataReaderData(IDataReader reader, SchemaColumnMappingCollection columnMapping, DataForAppend data, int unionSource)
        {
            fWriter.Position = data.EndDataPosition;
            int rowCounter = data.RecordCount;
            int maxRows = data.MaxRowCount;
            FieldInfo[] fields = data.FieldsInfo;

            // Maps each stored field to a column of this reader by name; the mapping is redone on
            // every call because each reader can order its columns differently.
            if (data.TableSchema != null)
            {
                SchemaColumnMappingCollection unionColumnMapping = null;
                bool isUnion = data.TableSchema is SchemaUnionDataTable;
                if (isUnion)
                {
                    // unionSource selects the source table whose column mappings apply, so it must
                    // be a valid index whenever the schema is a union.
                    SchemaUnionSourceTable source = ((SchemaUnionDataTable)data.TableSchema).SourceTables[unionSource];
                    unionColumnMapping = source.ColumnMappings;
                }

                string[] columnNames = new string[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                    columnNames[i] = reader.GetName(i);

                for (int i = 0; i < (fields != null ? fields.Length : 0); i++)
                {
                    String fieldName = fields[i].FieldName;
                    // @SourceTable is not taken from the reader; its value is the union source
                    // index written in the row loop.
                    if ((data.TableSchema is SchemaUnionDataTable) && (fieldName == "@SourceTable"))
                        // @SourceTable special value
                        continue;

                    // Name resolution takes two steps: a union source mapping turns the field name
                    // into that source's TableField, then a column mapping turns the result into
                    // its SQLOrigin; each step is skipped when no mapping entry matches.
                    string cname = fieldName;
                    if (isUnion)
                    {
                        if (unionColumnMapping != null)
                        {
                            SchemaColumnMapping mapping = unionColumnMapping.FindItem(cname);
                            if (mapping != null)
                                cname = mapping.TableField;
                        }
                    }

                    if (columnMapping != null)
                    {
                        SchemaColumnMapping mapping = columnMapping.FindItem(cname);
                        if (mapping != null)
                            cname = mapping.SQLOrigin;
                    }

                    // A field with no reader column of that name, compared case-insensitively,
                    // keeps -1 and is written as null in every row.
                    fields[i].MapToFieldIndex = -1;
                    for (int j = 0; j < columnNames.Length; j++)
                        if (string.Equals(columnNames[j], cname, StringComparison.OrdinalIgnoreCase))
                        {
                            fields[i].MapToFieldIndex = j;
                            break;
                        }
                }
            }

            BitArray nullValues = new BitArray(fields != null ? fields.Length : 0);
            // A negative maxRows such as -1 means no limit; otherwise writing stops once the
            // running count, which includes rows from earlier calls, reaches maxRows.
            while (reader.Read() && ((maxRows <= -1) || (rowCounter < maxRows)))
            {
                bool haveNulls = false;
                nullValues.SetAll(false);
                // An all-false bitmask is written before the values because the null bits are only
                // known after the field loop; the mask length does not depend on its bits, so it
                // can later be overwritten in place.
                long offsetNulls = fWriter.Position;
                fWriter.WriteBytes(BitMaskToByteArray(nullValues));
                int len2 = fields != null ? fields.Length : 0;
                for (int i = 0; i < len2; i++)
                {
                    int ord = fields[i].MapToFieldIndex;
                    // For union writes, the source index is stored as an Int32 in the @SourceTable
                    // column instead of a reader value.
                    if ((unionSource >= 0) && (fields[i].FieldName == "@SourceTable"))
                        // SourceTable column for union tables
                        fWriter.WriteInt32(unionSource);
                    else if ((ord == -1) || (reader.IsDBNull(ord)))
                    {
                        // A null gets a set bit and writes no bytes, so readers must skip it by
                        // checking the bitmask.
                        nullValues.Set(i, true);
                        haveNulls = true;
                    }
                    else
                        fWriter.WriteVariant(reader.GetValue(ord), fields[i].FieldDataType);
                }
                // Only rows with at least one null need the seek back; rows without nulls already
                // carry the correct all-zero mask.
                if (haveNulls)
                {
                    long save = fWriter.Position;
                    fWriter.Position = offsetNulls;
                    fWriter.WriteBytes(BitMaskToByteArray(nullValues));
                    fWriter.Position = save;
                }
                rowCounter++;
            }

            // Saves where the next data call or InternalEndWriteDataReader continues.
            data.EndDataPosition = (int)fWriter.Position;
            data.RecordCount = rowCounter;
            return rowCounter;
        }

        /// <summary>
        /// Positions the shared reader at the element, skips the schema flag and end offset, reads
        /// the schema if present, then reads the row count and field list, leaving the stream at
        /// the first row for the returned reader.
        /// </summary>
        protected override IDataReader InternalGetDataReader(StreamElementInfo element)
        {
            fReader.Position = ((Bin2ElementInfo)element).Offset;
            bool includeSchema = fReader.ReadBoolean();
            fReader.ReadInt32(); //schemaEndPos
            SchemaDataTable schemaTable = null;
            if (includeSchema)
                schemaTable = ReadDataTableSchema(element.Name);
            // The row count is passed to the reader so that Read stops after that many rows.
            int rowCount = fReader.ReadInt32();
            int fieldCount = ReadCount();
            FieldInfo[] finfo = new FieldInfo[fieldCount];
            for (int i = 0; i < fieldCount; i++)
            {
                string fieldName = fReader.ReadNullableString();
                DataType fieldType = (DataType)fReader.ReadByte();
                int fieldSize = fReader.ReadInt32();
                // A field stored as Blob takes its type from the schema when one was included.
                if ((fieldType == DataType.Blob) && (schemaTable != null))
                    fieldType = schemaTable.Fields[fieldName].DataType;
                finfo[i] = new FieldInfo();
                finfo[i].FieldName = fieldName;
                finfo[i].FieldDataType = fieldType;
                finfo[i].FieldSize = fieldSize;
            }
            return new Bin2DataReader(this, rowCount, finfo);
        }

        /// <summary>
        /// Loads a dataset element into an existing DataTable: optionally applies the stored
        /// schema, then checks the stored field list against the destination's columns and loads
        /// the rows.
        /// </summary>
        protected override void InternalReadDataTable(StreamElementInfo element, DataTable destination, bool applySchema, bool loadData)
        {
            fReader.Position = ((Bin2ElementInfo)element).Offset;
            bool includeSchema = fReader.ReadBoolean();
            int schemaEndPos = fReader.ReadInt32();

            if (applySchema)
            {
                // Applying a schema needs one stored in the stream; otherwise this throws.
                if (!includeSchema)
                    throw new DAException("Cannot find schema for table in stream received from server: {0}", element.Name);
                SchemaDataTable tableSchema = ReadDataTableSchema(element.Name);
                tableSchema.Name = destination.TableName;
                DataSetUtils.ApplyDataTableSchema(destination, tableSchema);
                //Set Stream's pointer to the end of schema data bytes 
                //beginning from current position 
                fReader.Position = schemaEndPos;
            }
            else if (schemaEndPos > 0)
            {
                // Set Stream's pointer to the end of schema data bytes 
                // beginning from current position 
                fReader.Position = schemaEndPos;
            }

            if (loadData == false)
                //schema only
                return;

            // read data
            int rowCount = fReader.ReadInt32();
            // A zero or negative count ends the load before the field list is read.
            if (rowCount <= 0)
                return;
            int fieldCount = ReadCount();
            FieldInfo[] finfo = new FieldInfo[fieldCount];
            bool errors = false;
            StringBuilder errorText = new StringBuilder("Format of the data in the stream doesn't match the destination table format.\r\n");
            // Every stored field must match a destination column found by its name, and the CLR
            // type mapped from its stored DataType must equal that column's type; all mismatches
            // are collected and reported together in one DAException.
            for (int i = 0; i < fieldCount; i++)
            {
                finfo[i] = new FieldInfo();
                finfo[i].FieldName = fReader.ReadNullableString();
                finfo[i].FieldDataType = (DataType)fReader.ReadByte();
                finfo[i].FieldSize = fReader.ReadInt32();
                DataColumn dc = destination.Columns[finfo[i].FieldName];
                if (dc != null)
                {
                    finfo[i].MapToFieldIndex = dc.Ordinal;
                    Type sourceType = FieldUtils.DataTypeToType(finfo[i].FieldDataType);
                    Type destType = dc.DataType;
                    if (sourceType != destType)
                    {
                        errors = true;
                        errorText.Append(String.Format("DataType mismatch for column {0}.{1}: {2} expected but {3} found in stream.\r\n",
                          destination.TableName, dc.ColumnName, destType.ToString(), sourceType.ToString()));
                    }
                }
                else
                {
                    errors = true;
                    errorText.Append(String.Format("Column {0} doesn't exist in destination table {1}\r\n", finfo[i].FieldName, destination.TableName));
                }
            }
            if (errors)
                throw new DAException(errorText.ToString());
            // compute size of bitmask 
            int bitmaskLength = (fieldCount + 7) / 8;

            // Enters load mode and switches off the DataSet's constraints so rows can be added in
            // any order; EndLoadData runs in finally even if a read fails, but EnforceConstraints
            // is not switched back on here.
            destination.BeginLoadData();
            DataSet ds = destination.DataSet;
            if (ds != null)
                ds.EnforceConstraints = false;

            // One slot per destination column; destination columns that are not in the stream stay
            // null in every row.
            object[] objects = new object[destination.Columns.Count];
            try
            {
                for (int rc = 0; rc < rowCount; rc++)
                {
                    // Cleared per row so that a null field does not keep the previous row's value.
                    for (int i = 0; i < (objects != null ? objects.Length : 0); i++)
                        objects[i] = null;

                    // Load Row data
                    byte[] bitmask = fReader.ReadBytes(bitmaskLength);
                    // The mask holds whole bytes, so it always has at least fieldCount bits to
                    // test.
                    BitArray bit = new BitArray(bitmask);
                    // Values are read only for fields whose null bit is clear and whose type is
                    // not Unknown, and they are placed at the mapped destination ordinal.
                    for (int i = 0; i < fieldCount; i++)
                    {
                        if (bit.Get(i))
                            continue;
                        FieldInfo fi = finfo[i];
                        if (fi.FieldDataType == DataType.Unknown)
                            continue;
                        objects[fi.MapToFieldIndex] = fReader.ReadVariant(fi.FieldDataType);
                    }
                    // Passing true accepts the row, so loaded rows count as unchanged.
                    destination.LoadDataRow(objects, true);
                }
            }
            finally
            {
                destination.EndLoadData();
            }
        }


        /// <summary>
        /// Writes a delta element: the change count, field names and types without sizes, the
        /// primary-key names, the reduced flag, the change count again, then every change with one
        /// bitmask-and-values block for old values and one for new values.
        /// </summary>
        protected override void InternalWriteDelta(Delta delta, bool dynamicSelect)
        {
            // Changes removed here are not written; delta.Count below is read after this call.
            delta.RemoveUnnecessaryChanges();
            // Once set, the reduced flag stays on for every later delta written by this streamer.
            if (dynamicSelect && (!fSendReducedDelta))
                fSendReducedDelta = true;

            Bin2ElementInfo elem = new Bin2ElementInfo(delta.Name, StreamElementType.Delta, fWriter.Position, null);
            Elements.Add(elem.Key, elem);

            fWriter.WriteInt32(delta.Count);

            SchemaField[] fields;
            int[] allDeltaFieldIndexes;
            // fields lists the schema fields the delta logs, and allDeltaFieldIndexes gives each
            // one's index into a change's OldValues and NewValues.
            GetLoggedDeltaFields(delta, out fields, out allDeltaFieldIndexes);
            int deltaFieldCount = fields.Length;
            fWriter.WriteInt32(deltaFieldCount);
            bool[] primaryKeys = new bool[deltaFieldCount];
            DataType[] fieldTypes = new DataType[deltaFieldCount];
            List<string> pkNames = new List<string>();
            for (int i = 0; i < deltaFieldCount; i++)
            {
                SchemaField fld = fields[i];
                fWriter.WriteNullableString(fld.Name);
                fWriter.WriteByte((byte)fld.DataType);
                fieldTypes[i] = fld.DataType;
                primaryKeys[i] = fld.InPrimaryKey;
                if (fld.InPrimaryKey)
                    pkNames.Add(fld.Name);
            }

            fWriter.WriteInt32(pkNames.Count);
            if (pkNames != null)
                foreach (String pkName in pkNames)
                    fWriter.WriteNullableString(pkName);

            fWriter.WriteBoolean(fSendReducedDelta);
            // The count appears a second time because InternalReadDelta reads it again at this
            // point, just before the changes.
            fWriter.WriteInt32(delta.Count);

            // Both masks are reused for every change; each bit is set again for each change before
            // writing.
            BitArray sendOldValues = new BitArray(deltaFieldCount);
            BitArray sendNewValues = new BitArray(deltaFieldCount);
            for (int cc = 0; cc < delta.Count; cc++)
            {
                DeltaChange dc = delta[cc];
                // Each change starts with type, ID, status and message, which InternalReadDelta
                // reads back in the same order.
                fWriter.WriteInt32((int)dc.Type);
                fWriter.WriteInt32(dc.ChangeID);
                fWriter.WriteInt32((int)dc.Status);
                fWriter.WriteNullableString(dc.Message);

                for (int j = 0; j < deltaFieldCount; j++)
                {
                    int idx = allDeltaFieldIndexes[j];
                    bool sendOldVals, sendNewVals;
                    // Whether each old and new value is sent is decided per field from both
                    // values, the reduced flag and primary-key membership; in these masks a set
                    // bit means sent, not null.
                    NeedIncludeValuesToStream(dc.OldValues[idx], dc.NewValues[idx], fSendReducedDelta, primaryKeys[j], out sendOldVals, out sendNewVals);
                    sendOldValues.Set(j, sendOldVals);
                    sendNewValues.Set(j, sendNewVals);
                }

                // Now writes a list of not null old values...
                fWriter.WriteBytes(BitMaskToByteArray(sendOldValues));
                // Values follow their mask in field order, only for set bits.
                for (int j = 0; j < deltaFieldCount; j++)
                    if (sendOldValues.Get(j))
                        fWriter.WriteVariant(dc.OldValues[allDeltaFieldIndexes[j]], fieldTypes[j]);

                // Now write a bit array with a list of not null new values...
                fWriter.WriteBytes(BitMaskToByteArray(sendNewValues));
                for (int j = 0; j < deltaFieldCount; j++)
                    if (sendNewValues.Get(j))
                        fWriter.WriteVariant(dc.NewValues[allDeltaFieldIndexes[j]], fieldTypes[j]);
            } // for cc
        }

        /// <summary>
        /// Reads a delta element back into delta and rejects it unless every stored field name
        /// exactly matches an updatable field of delta's schema and the primary-key count matches.
        /// Values are stored at the schema's updatable-field index, and values whose bit is clear
        /// are not assigned.
        /// </summary>
        protected override void InternalReadDelta(StreamElementInfo element, Delta delta)
        {
            fReader.Position = ((Bin2ElementInfo)element).Offset;
            int rowCount = fReader.ReadInt32();
            // An empty delta stops before the field list and leaves delta unchanged.
            if (rowCount == 0)
                return;
            int fieldCount = ReadCount();
            int bitmaskLength = (fieldCount + 7) / 8;

            string[] fieldNames = new string[fieldCount];
            Dictionary<int, string> fieldNamesByIndexes = new Dictionary<int, string>(fieldCount);
            // Keys use the default comparer, so names match case-sensitively and a repeated field
            // name in the stream makes Add throw.
            Dictionary<string, int> fieldIndexesByName = new Dictionary<string, int>(fieldCount);
            byte[] fieldTypes = new byte[fieldCount];

            for (int i = 0; i < fieldCount; i++)
            {
                string fieldName = fReader.ReadNullableString();
                byte fieldType = fReader.ReadByte();
                fieldNames[i] = fieldName;
                fieldTypes[i] = fieldType;
                fieldIndexesByName.Add(fieldName, i);
                fieldNamesByIndexes.Add(i, fieldName);
            }

            // The delta's field filter becomes the stream's field names, in stream order.
            delta.FieldsFilter = fieldNames;
            SchemaField[] updatableFields = delta.Schema.Fields.GetDeltaFields();
            // fieldMap turns a stream field position into the index of the updatable field with
            // the same name, with -1 for no match; updatableTypes holds the stream's type for each
            // matched field, indexed by that schema index.
            int[] fieldMap = new int[fieldCount];
            for (int i = 0; i < fieldCount; i++)
                fieldMap[i] = -1;
            DataType[] updatableTypes = new DataType[updatableFields.Length];
            for (int i = 0; i < updatableFields.Length; i++)
            {
                int index;
                if (fieldIndexesByName.TryGetValue(updatableFields[i].Name, out index))
                {
                    fieldMap[index] = i;
                    updatableTypes[i] = (DataType)fieldTypes[index];
                }
            }

            List<string> invalidFields = new List<string>();
            // Every unmatched stream field is named in one DAException along with the table name.
            for (int i = 0; i < fieldMap.Length; i++)
                if (fieldMap[i] == -1)
                    invalidFields.Add(fieldNamesByIndexes[i]);
            if (invalidFields.Count > 0)
            {
                StringBuilder sb = new StringBuilder("Some fields in delta do not exists in the table or are not updatable.");
                sb.Append("\r\n");
                sb.Append("Table: ");
                sb.Append(element.Name);
                sb.Append("\r\n");
                sb.Append("Field(s): ");
                if (invalidFields != null)
                {
                    int cnt = 0;
                    foreach (string name in invalidFields)
                    {
                        if (cnt > 0)
                            sb.Append(", ");
                        sb.Append(name);
                        cnt++;
                    }
                }
                throw new DAException(sb.ToString());
            }
            // Only the count is checked; the key names that follow are read and thrown away.
            int primaryKeyCount = fReader.Reader.ReadInt32();
            if (primaryKeyCount != delta.Schema.Fields.PrimaryKeyFieldCount)
                throw new DAException("PrimaryKeyFieldCount is incorrect");
            for (int i = 0; i < primaryKeyCount; i++)
                fReader.ReadNullableString();
            // The stream's flag replaces the streamer's own and is copied onto the delta.
            fSendReducedDelta = fReader.ReadBoolean();
            delta.IsReduced = fSendReducedDelta;

            // Second copy of the change count written by InternalWriteDelta; this copy drives the
            // loop.
            rowCount = fReader.ReadInt32();
            for (int i = 0; i < rowCount; i++)
            {
                ChangeType ct = (ChangeType)fReader.ReadInt32();
                int id = fReader.ReadInt32();
                ChangeStatus status = (ChangeStatus)fReader.ReadInt32();
                string error = fReader.ReadNullableString();
                // A change is added under the stored ID, then its status, message and type are set
                // from the stream.
                DeltaChange dc = delta.Add(id);
                dc.Status = status;
                dc.Message = error;
                dc.Type = ct;

                // Read Old Values null bitmask...
                byte[] bitmask = fReader.ReadBytes(bitmaskLength);
                BitArray sendOldVals = new BitArray(bitmask);
                for (int idx = 0; idx < fieldCount; idx++)
                {
                    int mapTo = fieldMap[idx];
                    // A set bit means the value was sent; it is read with the field's stored type
                    // and placed at the mapped schema index.
                    if (sendOldVals.Get(idx))
                        dc.OldValues[mapTo] = fReader.ReadVariant(updatableTypes[mapTo]);
                }

                // Read New Values null bitmask...
                bitmask = fReader.Reader.ReadBytes(bitmaskLength);
                BitArray sendNewVals = new BitArray(bitmask);
                for (int idx = 0; idx < fieldCount; idx++)
                {
                    int mapTo = fieldMap[idx];
                    if (sendNewVals.Get(idx))
                        dc.NewValues[mapTo] = fReader.ReadVariant(updatableTypes[mapTo]);
                }
            }
        }

        /// <summary>
        /// Stores schema fields, filtered case-insensitively by fields when that is non-empty, then
        /// parameters. Each section is an Int32 item count, an Int32 count of public properties,
        /// and then, for each item, property names paired with string values found by reflection.
        /// </summary>
        protected override void InternalWriteDataTableSchema(SchemaDataTable tableSchema, string[] fields)
        {
            bool useFields = (fields != null) && (fields.Length > 0);
            List<SchemaField> allowed = new List<SchemaField>();
            int cnt = fields != null ? fields.Length : 0;

            if (tableSchema.Fields != null)
                foreach (SchemaField f in tableSchema.Fields)
                {
                    if (useFields)
                    {
                        bool added = false;
                        for (int k = 0; k < cnt; k++)
                        {
                            added = string.Equals(f.Name, fields[k], StringComparison.OrdinalIgnoreCase);
                            if (added)
                                break;
                        }
                        if (!added)
                            continue;
                    }
                    allowed.Add(f);
                }

            Type type = typeof(SchemaField);
            ICollection<PropertyInfo> pList = type.GetProperties() as ICollection<PropertyInfo>;
            int count = allowed.Count;
            fWriter.WriteInt32(count);
            fWriter.WriteInt32(pList != null ? pList.Count : 0);
            for (int i = 0; i < count; i++)
            {
                SchemaField item = allowed[i];
                if (pList != null)
                    foreach (PropertyInfo prop in pList)
                    {
                        fWriter.WriteString(prop.Name);
                        object value = prop.GetValue(item, null);
                        // For fields, CustomAttributes is written with an empty value.
                        if (prop.Name == "CustomAttributes")
                            value = "";
                        // Enum values are written as strings: DataType, BlobType and Alignment
                        // values get the prefixes shown before the enum name, and other enums are
                        // written as their plain name.
                        if (prop.PropertyType.IsEnum)
                        {
                            if (prop.Name == "DataType")
                                fWriter.WriteString("dat" + value.ToString());
                            else if (prop.Name == "BlobType")
                                fWriter.WriteString("dabt" + value.ToString());
                            else if (prop.Name == "Alignment")
                                fWriter.WriteString("ta" + value.ToString());
                            else
                                fWriter.WriteString(Convert.ToString(value));
                        }
                        else
                            fWriter.WriteNullableString(Convert.ToString(value));
                    }
            }

            // parameters
            type = typeof(SchemaParameter);
            pList = type.GetProperties() as ICollection<PropertyInfo>;
            count = tableSchema.Parameters.Count;

            fWriter.WriteInt32(count);
            fWriter.WriteInt32(pList != null ? pList.Count : 0); // count of attributes
            if (tableSchema.Parameters != null)
                foreach (SchemaParameter item in tableSchema.Parameters)
                {
                    if (pList != null)
                        foreach (PropertyInfo prop in pList)
                        {
                            // For parameters, CustomAttributes is left out, name included.
                            if (prop.Name == "CustomAttributes")
                                continue;
                            fWriter.WriteString(prop.Name);
                            object value = prop.GetValue(item, null);
                            if (prop.PropertyType.IsEnum)
                            {
                                if (prop.Name == "DataType")
                                    fWriter.WriteString("dat" + value.ToString());
                                else if (prop.Name == "BlobType")
                                    fWriter.WriteString("dabt" + value.ToString());
                                else if (prop.Name == "Alignment")
                                    fWriter.WriteString("ta" + value.ToString());
                                else if (prop.Name == "Direction")
                                    fWriter.WriteString("dapt" + value.ToString());
                                else
                                    fWriter.WriteString(Convert.ToString(value));
                            }
                            else
                                fWriter.WriteNullableString(Convert.ToString(value));
                        }
                }
        }

        /// <summary>
        /// Finds the element under the key "t#" plus the lower-cased table name, seeks to it and
        /// returns null when it holds no schema. Otherwise each field and parameter is rebuilt by
        /// putting its stored property pairs as child nodes under a temporary XML root and
        /// deserializing them with AdvancedXmlSerializer into a new item.
        /// </summary>
        protected override SchemaDataTable InternalReadDataTableSchema(string tableName)
        {
            string key = ("t#" + tableName).ToLower(System.Globalization.CultureInfo.InvariantCulture);
            StreamElementInfo elem;
            if (!Elements.TryGetValue(key, out elem))
                throw new DAException("Table cannot be found in data packet: {0}", tableName);
            fReader.Position = ((Bin2ElementInfo)elem).Offset;
            bool hasSchema = fReader.ReadBoolean();
            fReader.ReadInt32(); //endOfs
            if (!hasSchema)
                return null;
            SchemaDataTable table = new SchemaDataTable();
            table.Name = tableName;
            AdvancedXmlSerializer serializer = new AdvancedXmlSerializer();

            XmlDocument doc = new XmlDocument();
            XmlNode node;
            // Field count and properties per field, as written by InternalWriteDataTableSchema.
            int cnt = fReader.ReadInt32();
            int len = fReader.ReadInt32();

            if (cnt >= 0)
            {
                // Fields are added under a name made of one new GUID plus the index, so names
                // within one read differ; the deserialized properties are then applied to the
                // added field.
                string subguid = Guid.NewGuid().ToString() + "_Field_";
                {
                    for (int i = 0; i < cnt; i++)
                    {
                        // The document is cleared and given a fresh root for each item, so no
                        // properties carry over between items.
                        doc.RemoveAll();
                        node = DOMHelper.AddRootNode(doc, "xxx");
                        for (int j = 0; j < len; j++)
                        {
                            string prop = fReader.ReadString();
                            string value = fReader.ReadNullableString();
                            DOMHelper.AddChildNode(node, prop, value);
                        }
                        SchemaField item = table.Fields.Add(subguid + i.ToString(CultureInfo.InvariantCulture));
                        serializer.Deserialize(item, node);
                    }
                }
            }
            cnt = fReader.ReadInt32();
            len = fReader.ReadInt32();

            if (cnt > 0)
            {
                for (int i = 0; i < cnt; i++)
                {
                    doc.RemoveAll();
                    node = DOMHelper.AddRootNode(doc, "xxx");
                    for (int j = 0; j < len; j++)
                    {
                        string prop = fReader.ReadString();
                        string value = fReader.ReadNullableString();
                        DOMHelper.AddChildNode(node, prop, value);
                    }
                    // Parameters are added as Param0, Param1 and so on before their stored
                    // properties are deserialized onto them.
                    SchemaParameter p = table.Parameters.Add("Param" + i.ToString(CultureInfo.InvariantCulture));
                    serializer.Deserialize(p, node);
                }
            }
            return table;
        }

        public Bin2DataStreamer()
            : base()
        {
        }
        public Bin2DataStreamer(IContainer container)
            : base(container)
        {
        }
        public Bin2DataStreamer(System.IO.Stream dataStream, StreamerInitialization mode)
            : base(dataStream, mode)
        {
        }

        /// <summary>
        /// Also changed by InternalWriteDelta for dynamic selects and by InternalReadDelta from the
        /// stream.
        /// </summary>
        public bool SendReducedDelta
        {
            get { return fSendReducedDelta; }
            set { fSendReducedDelta = value; }
        }

        public override StreamType StreamType
        {
            get { return StreamType.Binary; }
        }

        /// <summary>
        /// Used only when InternalInitializeStreamer creates the reader or writer, so it must be
        /// set before initialization; strings are read back correctly only when reader and writer
        /// use the same encoding.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Encoding DefaultStringEncoding
        {
            get { return fDefaultStringEncoding; }
            set { fDefaultStringEncoding = value; }
        }
    }
}
