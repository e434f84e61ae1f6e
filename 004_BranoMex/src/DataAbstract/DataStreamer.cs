/*
 * Serializes tables, data readers, deltas and table schemas to a stream and reads them back. It
 * leaves the byte format to derived classes through the abstract Internal* members. Public methods
 * check arguments, build lookup keys and handle setup and cleanup, then delegate.
 * InitializeStreamer must run first: it clears Elements and records the mode. Reads look up
 * Elements by a lowercased key, "t#" plus a table name or "d#" plus a delta name; this class only
 * clears that dictionary. FinalizeStreamer, or Dispose while initialized, returns the mode to
 * None.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Globalization;

using BranoMex.DataAbstract.Common;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract
{
	public abstract class DataStreamer : BaseComponent
	{
		#region Constructors

		protected DataStreamer()
		{

		}

		protected DataStreamer(IContainer container)
			: base(container)
		{

		}

		/// <summary>
		/// Initializes at once, so it throws for a null stream or the None mode exactly as
		/// InitializeStreamer does.
		/// </summary>
		protected DataStreamer(Stream dataStream, StreamerInitialization mode)
		{
			this.InitializeStreamer(dataStream, mode);
		}

		#endregion

		#region Public methods

		#region Initialize/finalize streamer

		/// <summary>
		/// None means "not initialized". Dispose checks it to decide whether FinalizeStreamer still
		/// has to run.
		/// </summary>
		private StreamerInitialization fInitializationMode = StreamerInitialization.None;
		protected StreamerInitialization InitializationMode
		{
			get
			{
				return this.fInitializationMode;
			}
		}

		/// <summary>
		/// Elements is cleared and the mode is stored before the derived call, so
		/// InternalInitializeStreamer already sees the new mode. If that call throws, the mode goes
		/// back to None so Dispose will not finalize a half-opened stream. Elements is not cleared
		/// again, so it keeps whatever the derived class added before failing. The exception is
		/// rethrown unchanged.
		/// </summary>
		public void InitializeStreamer(Stream dataStream, StreamerInitialization mode)
		{
			if (dataStream == null)
				throw new ArgumentNullException("dataStream");

			if (mode == StreamerInitialization.None)
				throw new DAException(@"Streamer cannot be initialized with the StreamerInitialization.None mode");

			this.fElements.Clear();
			this.fInitializationMode = mode;

			try
			{
				this.InternalInitializeStreamer(dataStream, mode);
			}
			catch (Exception)
			{
				this.fInitializationMode = StreamerInitialization.None;
				throw;
			}
		}

		#endregion

		#region Content inspections

		/// <summary>
		/// Keys are the prefixed, invariant-lowercased names: table "Orders" is stored as
		/// "t#orders" and its delta as "d#orders". Lookups therefore ignore the case of the name.
		/// </summary>
		private Dictionary<string, StreamElementInfo> fElements = new Dictionary<string, StreamElementInfo>();
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Dictionary<string, StreamElementInfo> Elements
		{
			get
			{
				return this.fElements;
			}
		}

		/// <summary>
		/// Counts with a linear scan of all entries and returns 0 when Elements is empty.
		/// </summary>
		public int CountElements(StreamElementType elementType)
		{
			int count = 0;

			Dictionary<string, StreamElementInfo>.ValueCollection values = this.Elements.Values;
			if (values != null)
				foreach (StreamElementInfo info in values)
				{
					if (info.ElementType == elementType)
						count++;
				}

			return count;
		}

		/// <summary>
		/// Builds a new list on each call, in the dictionary's enumeration order. An empty list
		/// means no element of that type.
		/// </summary>
		public List<StreamElementInfo> ListElements(StreamElementType elementType)
		{
			List<StreamElementInfo> result = new List<StreamElementInfo>();

			Dictionary<string, StreamElementInfo>.ValueCollection values = this.Elements.Values;
			if (values != null)
				foreach (StreamElementInfo info in values)
				{
					if (info.ElementType == elementType)
						result.Add(info);
				}

			return result;
		}

		#endregion

		#region Write other data

		/// <summary>
		/// Starts a three-step write: the DataForAppend returned here goes to each
		/// WriteDataReaderData call and finally to EndWriteDataReader. Each step only hands its
		/// arguments to the derived class, so the returned counts and the use of unionSource are
		/// defined there.
		/// </summary>
		public DataForAppend BeginWriteDataReader(SchemaDataTable tableSchema, string[] fields, int maxRecords, bool includeSchema)
		{
			return this.InternalBeginWriteDataReader(tableSchema, fields, maxRecords, includeSchema);
		}

		public int WriteDataReaderData(IDataReader reader, SchemaColumnMappingCollection columnMapping, DataForAppend data, int unionSource)
		{
			return this.InternalWriteDataReaderData(reader, columnMapping, data, unionSource);
		}

		public int EndWriteDataReader(DataForAppend data)
		{
			return this.InternalEndWriteDataReader(data);
		}

		/// <summary>
		/// Throws if Elements already holds a "d#" entry under this table's name. A Delta is built
		/// from the table and written only when it has changes. It is returned either way, so an
		/// empty delta is returned to the caller but puts nothing in the stream.
		/// </summary>
		public Delta WriteDelta(DataTable table, bool dynamicSelect)
		{
			string key = string.Format(@"d#{0}", table.TableName).ToLower(CultureInfo.InvariantCulture);
			if (this.Elements.ContainsKey(key))
				throw new DAException(@"Delta is already present in the stream: {0}", table.TableName);

			Delta delta = new Delta(table);
			if (delta.Count > 0)
				this.InternalWriteDelta(delta, dynamicSelect);

			return delta;
		}

		public void WriteDelta(Delta delta)
		{
			this.WriteDelta(delta, false);
		}

		/// <summary>
		/// Unlike the DataTable overload, this one does not check Elements for an existing entry.
		/// An empty delta is skipped silently.
		/// </summary>
		public void WriteDelta(Delta delta, bool dynamicSelect)
		{
			if (delta.Count > 0)
				this.InternalWriteDelta(delta, dynamicSelect);
		}

		/// <summary>
		/// Throws DAException when the schema has no dataset with this name. Otherwise it builds an
		/// empty Delta on that table schema and fills it through ReadDelta.
		/// </summary>
		public Delta ReadDelta(BranoMex.DataAbstract.Schema.Schema schema, string tableName)
		{
			SchemaDataTable tableSchema = schema.FindDataset(tableName);
			if (tableSchema == null)
				throw new DAException(@"Table {0} does not found in the schema.", tableName);

			Delta result = new Delta(tableSchema);
			this.ReadDelta(result);

			return result;
		}

		/// <summary>
		/// The destination is always cleared first. A missing "d#" entry therefore leaves it empty
		/// instead of throwing, unlike ReadDataTable and GetDataReader.
		/// </summary>
		public void ReadDelta(Delta destination)
		{
			destination.Clear();

			string key = string.Format(@"d#{0}", destination.Name).ToLower(CultureInfo.InvariantCulture);
			if (!this.Elements.ContainsKey(key))
				return;

			StreamElementInfo element = this.Elements[key];
			this.InternalReadDelta(element, destination);
		}

		public SchemaDataTable ReadDataTableSchema(string tableName)
		{
			return this.InternalReadDataTableSchema(tableName);
		}

		#endregion

		#endregion

		#region Protected 

		/// <summary>
		/// Compares ordinally and ignores case. A null array, or one without the item, gives false.
		/// </summary>
		protected static bool ItemExistInArray(string[] data, string item)
		{
			if (data != null)
				for (int i = 0; i < data.Length; i++)
				{
					if (string.Equals(data[i], item, StringComparison.OrdinalIgnoreCase))
						return true;
				}

			return false;
		}

		/// <summary>
		/// Returns the delta fields to log and, for each one, its index in the schema's full delta
		/// field list. With no filter the mapping is the identity. Example: delta fields [ID, Name,
		/// Price] with filter ["price", "id"] give fields [ID, Price] and mapping [0, 2]. Output
		/// order follows the schema, not the filter. Filter names missing from the schema are
		/// ignored. Both sides are uppercased with the invariant culture, so matching ignores case.
		/// </summary>
		protected static void GetLoggedDeltaFields(Delta delta, out SchemaField[] fields, out int[] mapping)
		{
			fields = delta.Schema.Fields.GetDeltaFields();
			int fieldCount = fields.Length;

			string[] deltaFieldsList = delta.FieldsFilter;
			if ((deltaFieldsList == null) || (deltaFieldsList.Length == 0))
			{
				mapping = new int[fieldCount];
				for (int i = 0; i < mapping.Length; i++)
					mapping[i] = i;

				return;
			}

			List<string> fieldFilter = new List<string>(deltaFieldsList.Length);
			List<int> fieldMapping = new List<int>(deltaFieldsList.Length);
			List<SchemaField> resultFields = new List<SchemaField>(fieldCount);

			for (int i = 0; i < deltaFieldsList.Length; i++)
				fieldFilter.Add(deltaFieldsList[i].ToUpper(CultureInfo.InvariantCulture));

			for (int i = 0; i < fieldCount; i++)
			{
				string fieldName = fields[i].Name.ToUpper(CultureInfo.InvariantCulture);
				if (fieldFilter.Contains(fieldName))
				{
					resultFields.Add(fields[i]);
					fieldMapping.Add(i);
				}
			}

			fields = resultFields.ToArray();
			mapping = fieldMapping.ToArray();
		}

		/// <summary>
		/// In a reduced delta, a value is written only if the field is a primary key or its value
		/// changed, and the value is neither null nor DBNull. Example: old 5 and new 5 on a non-key
		/// field write neither, but on a key field write both; old DBNull and new 3 write only the
		/// new value. A full delta writes every assigned value.
		/// </summary>
		protected static void NeedIncludeValuesToStream(
			object oldValue,
			object newValue,
			bool isReducedDelta,
			bool isPrimaryKey,
			out bool includeOld,
			out bool includeNew)
		{

			if (isReducedDelta)
			{
				bool valueChanged = DataStreamer.ValueIsChanged(oldValue, newValue);
				includeOld = ((isPrimaryKey || valueChanged) && DataStreamer.IsDbValueAssigned(oldValue));
				includeNew = ((isPrimaryKey || valueChanged) && DataStreamer.IsDbValueAssigned(newValue));
			}
			else
			{
				includeOld = DataStreamer.IsDbValueAssigned(oldValue);
				includeNew = DataStreamer.IsDbValueAssigned(newValue);
			}
		}

		#endregion

		#region Specific methods

		/// <summary>
		/// The mode is reset in finally, so the streamer counts as uninitialized even when
		/// InternalFinalizeStreamer throws; the exception still propagates.
		/// </summary>
		public void FinalizeStreamer()
		{
			try
			{
				this.InternalFinalizeStreamer();
			}
			finally
			{
				this.fInitializationMode = StreamerInitialization.None;
			}
		}

		/// <summary>
		/// Finalizes only while initialized, so a second Dispose, or a Dispose after an explicit
		/// FinalizeStreamer, does not call InternalFinalizeStreamer again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.InitializationMode != StreamerInitialization.None)
					this.FinalizeStreamer();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Undoes DisableReadOnlyFields for exactly the columns it returned: AutoIncrement is
		/// switched back on and the marker property is removed. A null list does nothing.
		/// </summary>
		private void RestoreReadOnlyFields(DataTable table, List<DataColumn> columns)
		{
			if (columns != null)
				foreach (DataColumn column in columns)
				{
					column.AutoIncrement = true;
					column.ExtendedProperties.Remove("AutoIncrement");
				}
		}

		/// <summary>
		/// Switches off AutoIncrement on every auto-incrementing column of the destination for the
		/// duration of a load. Each changed column is tagged with an "AutoIncrement" extended
		/// property and returned, so RestoreReadOnlyFields knows what to switch back on. The
		/// enumerator is disposed in finally when it supports IDisposable.
		/// </summary>
		private List<DataColumn> DisableReadOnlyFields(DataTable table)
		{
			List<DataColumn> result = new List<DataColumn>();

			DataColumnCollection columns = table.Columns;
			if (columns != null)
			{
				IEnumerator Enumerator = columns.GetEnumerator();
				if (Enumerator != null)
				{
					try
					{
						while (Enumerator.MoveNext())
						{
							DataColumn column = (DataColumn)Enumerator.Current;
							if (!column.AutoIncrement)
								continue;

							column.AutoIncrement = false;
							column.ExtendedProperties.Add("AutoIncrement", true);

							result.Add(column);
						}
					}
					finally
					{
						if (Enumerator is IDisposable)
							(Enumerator as IDisposable).Dispose();
					}
				}
			}

			return result;
		}

		#region Private helper methods

		/// <summary>
		/// Two unassigned values count as unchanged, and one assigned side against an unassigned
		/// one counts as changed. Byte arrays are compared byte by byte, so two separate [1, 2]
		/// arrays are equal. Everything else uses Equals, so a boxed int 5 against a boxed long 5
		/// counts as changed.
		/// </summary>
		private static bool ValueIsChanged(object oldValue, object newValue)
		{
			if (!DataStreamer.IsDbValueAssigned(oldValue))
				return DataStreamer.IsDbValueAssigned(newValue);
			else if (!DataStreamer.IsDbValueAssigned(newValue))
				return true;
			else if ((oldValue is byte[]) && (newValue is byte[]))
			{
				byte[] Old = (byte[])oldValue;
				byte[] New = (byte[])newValue;
				if (Old.Length != New.Length)
					return true;
				else
					for (int i = 0; i < Old.Length; i++)
					{
						if (Old[i] != New[i])
							return true;
					}

				return false;
			}
			else
				return !oldValue.Equals(newValue);
		}

		/// <summary>
		/// Null and DBNull.Value both count as "no value".
		/// </summary>
		private static bool IsDbValueAssigned(object value)
		{
			return (value != null) && !value.Equals(DBNull.Value);
		}

		#endregion

		#endregion

		#region Abstract members

		/// <summary>
		/// Defaults to false; derived streamers override it to report that they need a table schema
		/// when writing reader data.
		/// </summary>
		public virtual bool DataReaderNeedsSchema
		{
			get
			{
				return false;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public abstract StreamType StreamType
		{
			get;
		}

		protected abstract void InternalInitializeStreamer(Stream dataStream, StreamerInitialization mode);
		protected abstract void InternalFinalizeStreamer();
		protected abstract void InternalWriteDataReader(IDataReader reader, SchemaDataTable tableSchema, int maxRecords, bool includeSchema);
		protected abstract void InternalWriteDataReader(IDataReader reader, SchemaDataTable tableSchema, string[] fields, int maxRecords, bool includeSchema, SchemaColumnMappingCollection columnMapping);
		protected abstract DataForAppend InternalBeginWriteDataReader(SchemaDataTable tableSchema, string[] fields, int maxRecords, bool includeSchema);
		protected abstract int InternalWriteDataReaderData(IDataReader reader, SchemaColumnMappingCollection columnMapping, DataForAppend data, int unionSource);
		protected abstract int InternalEndWriteDataReader(DataForAppend data);
		protected abstract IDataReader InternalGetDataReader(StreamElementInfo element);
		protected abstract void InternalReadDataTable(StreamElementInfo element, DataTable destination, bool applySchema, bool loadData);
		protected abstract void InternalWriteDelta(Delta delta, bool dynamicSelect);
		protected abstract void InternalReadDelta(StreamElementInfo element, Delta delta);
		protected abstract void InternalWriteDataTableSchema(SchemaDataTable tableSchema, string[] fields);
		protected abstract SchemaDataTable InternalReadDataTableSchema(string tableName);

		#endregion

		/// <summary>
		/// Throws DAException when there is no "t#" entry for the table. Auto-increment is turned
		/// off around the derived read and restored in finally, even if the read throws.
		/// </summary>
		public void ReadDataTable(string tableName, DataTable destination, bool applySchema, bool loadData)
		{
			string key = string.Format(@"t#{0}", tableName).ToLower(CultureInfo.InvariantCulture);
			StreamElementInfo element;
			if (!this.Elements.TryGetValue(key, out element))
				throw new DAException(@"Table cannot be found in data packet: {0}", tableName);

			List<DataColumn> readOnlyFields = this.DisableReadOnlyFields(destination);
			try
			{
				this.InternalReadDataTable(element, destination, applySchema, loadData);
			}
			finally
			{
				this.RestoreReadOnlyFields(destination, readOnlyFields);
			}
		}

		#region methods for writing 

		/// <summary>
		/// Uses the defaults: no schema applied, records loaded.
		/// </summary>
		public void ReadDataTable(Stream dataStream, string tableName, DataTable destination)
		{
			this.ReadDataTable(dataStream, tableName, destination, false, true);
		}

		public void ReadDataTable(Stream dataStream, string tableName, DataTable destination, bool applySchema)
		{
			this.ReadDataTable(dataStream, tableName, destination, applySchema, true);
		}

		/// <summary>
		/// Runs a full session: initialize for reading from the beginning, read, then finalize in
		/// finally. It replaces any earlier initialization, clears Elements and leaves the streamer
		/// uninitialized afterwards.
		/// </summary>
		public void ReadDataTable(Stream dataStream, string tableName, DataTable destination, bool applySchema, bool loadRecords)
		{
            this.InitializeStreamer(dataStream, StreamerInitialization.ReadFromBeginning);
			try
			{
				this.ReadDataTable(tableName, destination, applySchema, loadRecords);
			}
			finally
			{
				this.FinalizeStreamer();
			}
		}

		/// <summary>
		/// Throws DAException when the table is missing. The reader itself is created by the
		/// derived class.
		/// </summary>
		public IDataReader GetDataReader(string tableName)
		{
			string key = string.Format(@"t#{0}", tableName).ToLower(CultureInfo.InvariantCulture);
			if (!Elements.ContainsKey(key))
				throw new DAException(@"Table cannot be found in data packet: {0}", tableName);

			return this.InternalGetDataReader(this.Elements[key]);
		}

		/// <summary>
		/// Wraps the DataTable in a DataTableReader that is disposed once writing ends, even when
		/// writing throws.
		/// </summary>
		public void WriteDataTable(DataTable table, SchemaDataTable tableSchema, int maxRecords, bool includeSchema)
		{
			using (DataTableReader reader = table.CreateDataReader())
				this.WriteDataReader(reader, tableSchema, maxRecords, includeSchema);
		}

		/// <summary>
		/// Passes -1 as maxRecords and leaves out the schema; what -1 means is decided by
		/// InternalWriteDataReader.
		/// </summary>
		public void WriteDataTable(DataTable table, SchemaDataTable tableSchema)
		{
			this.WriteDataTable(table, tableSchema, -1, false);
		}

		/// <summary>
		/// Same as the four-argument overload with includeSchema set to false.
		/// </summary>
		public void WriteDataReader(IDataReader reader, SchemaDataTable tableSchema, int maxRecords)
		{
			this.InternalWriteDataReader(reader, tableSchema, maxRecords, false);
		}

		public void WriteDataReader(IDataReader reader, SchemaDataTable tableSchema, int maxRecords, bool includeSchema)
		{
			this.InternalWriteDataReader(reader, tableSchema, maxRecords, includeSchema);
		}

		public void WriteDataReader(IDataReader reader, SchemaDataTable tableSchema, string[] fields, int maxRecords, bool includeSchema, SchemaColumnMappingCollection columnMapping)
		{
			this.InternalWriteDataReader(reader, tableSchema, fields, maxRecords, includeSchema, columnMapping);
		}

		public void WriteDataReader(IDataReader reader, SchemaDataTable tableSchema)
		{
			this.WriteDataReader(reader, tableSchema, -1, false);
		}

		#endregion

		#region IDataReader wrapper

		/// <summary>
		/// Base for format-specific readers over a single result set: NextResult is false and Depth
		/// and RecordsAffected are 0. Derived readers supply the indexers, Read and the column
		/// metadata. The typed getters convert the indexer value with Convert, which returns 0 for
		/// null but throws for DBNull, so callers check IsDBNull first. Schema tables, nested
		/// readers and chunked byte or char reads throw NotSupportedException.
		/// </summary>
		protected abstract class DataReader : IDataReader
		{
			#region IDataReader Members

			public abstract int FieldCount
			{
				get;
			}

			public abstract bool IsClosed
			{
				get;
			}

			public abstract object this[int index]
			{
				get;
			}

			public abstract object this[string name]
			{
				get;
			}

			public abstract bool Read();

			public abstract int GetOrdinal(string name);

			public abstract string GetName(int index);

			public abstract Type GetFieldType(int index);

			public abstract string GetDataTypeName(int index);

			public abstract void Close();

			public int RecordsAffected
			{
				get
				{
					return 0;
				}
			}

			public int Depth
			{
				get
				{
					return 0;
				}
			}

			public bool NextResult()
			{
				return false;
			}

			/// <summary>
			/// Both a null and a DBNull.Value from the indexer count as DB null here.
			/// </summary>
			public bool IsDBNull(int index)
			{
				object value = this[index];
				return (value == null) || (value is DBNull);
			}

			/// <summary>
			/// Copies only as many values as both sides allow: a 3-slot array on a 5-field row gets
			/// 3 values, and the method returns 3.
			/// </summary>
			public int GetValues(object[] values)
			{
				int count = Math.Min(values.Length, this.FieldCount);

				for (int i = 0; i < count; i++)
					values[i] = this.GetValue(i);

				return count;
			}

			public object GetValue(int index)
			{
				return this[index];
			}

			public string GetString(int index)
			{
				return Convert.ToString(this[index]);
			}

			public DataTable GetSchemaTable()
			{
				throw new NotSupportedException();
			}

			public long GetInt64(int index)
			{
				return Convert.ToInt64(this[index]);
			}

			public int GetInt32(int index)
			{
				return Convert.ToInt32(this[index]);
			}

			public short GetInt16(int index)
			{
				return Convert.ToInt16(this[index]);
			}

			public Guid GetGuid(int index)
			{
				// Builds the Guid from the value's string form, so the value must be a Guid or
				// text that Guid can parse.
				return new Guid(Convert.ToString(this[index]));
			}

			public float GetFloat(int index)
			{
				return Convert.ToSingle(this[index]);
			}

			public double GetDouble(int index)
			{
				return Convert.ToDouble(this[index]);
			}

			public decimal GetDecimal(int index)
			{
				return Convert.ToDecimal(this[index]);
			}

			public DateTime GetDateTime(int index)
			{
				return Convert.ToDateTime(this[index]);
			}

			public IDataReader GetData(int index)
			{
				throw new NotSupportedException();
			}

			public long GetChars(int index, long fieldOffset, char[] buffer, int offset, int length)
			{
				throw new NotSupportedException();
			}

			public char GetChar(int index)
			{
				return Convert.ToChar(this[index]);
			}

			public long GetBytes(int index, long fieldOffset, byte[] buffer, int offset, int length)
			{
				throw new NotSupportedException();
			}

			public byte GetByte(int index)
			{
				return Convert.ToByte(this[index]);
			}

			public bool GetBoolean(int index)
			{
				return Convert.ToBoolean(this[index]);
			}

			#endregion

			#region IDisposable Members

			/// <summary>
			/// Disposing only closes the reader through the derived Close.
			/// </summary>
			public void Dispose()
			{
				this.Close();
			}

			#endregion
		}

		#endregion
	}
}
