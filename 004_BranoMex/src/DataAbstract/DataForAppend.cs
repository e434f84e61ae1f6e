/*
 * A plain mutable holder with no logic: each property gets and sets its own backing field without
 * validation or defaults beyond zero and null. Callers must fill in and keep consistent the
 * schema, positions, counts and field arrays themselves.
 */
namespace BranoMex.DataAbstract
{
using BranoMex.DataAbstract.Schema;

public class DataForAppend
{
    private SchemaDataTable _tableSchema;

    private int _endDataPosition;

    private int _countOfRecordsPosition;

    private int _countOfRecords;

    private int _maxCountOfRecords;

    private int[] _realFields;

    private FieldInfo[] _fieldsInfo;

    public SchemaDataTable TableSchema {
		get {
			return this._tableSchema;
		}
		set {
			this._tableSchema = value;
		}
	}

    public int EndDataPosition {
		get {
			return this._endDataPosition;
		}
		set {
			this._endDataPosition = value;
		}
	}

    public int CountOfRecordsPosition {
		get {
			return this._countOfRecordsPosition;
		}
		set {
			this._countOfRecordsPosition = value;
		}
	}

    public int RecordCount {
		get {
			return this._countOfRecords;
		}
		set {
			this._countOfRecords = value;
		}
	}

    public int MaxRowCount {
		get {
			return this._maxCountOfRecords;
		}
		set {
			this._maxCountOfRecords = value;
		}
	}

    /// <summary>
    /// The array is stored and returned by reference, so changes made through either the setter's
    /// argument or the getter's result are seen by every holder.
    /// </summary>
    public int[] RealFields {
		get {
			return this._realFields;
		}
		set {
			this._realFields = value;
		}
	}

    public FieldInfo[] FieldsInfo {
		get {
			return this._fieldsInfo;
		}
		set {
			this._fieldsInfo = value;
		}
	}
}
}
