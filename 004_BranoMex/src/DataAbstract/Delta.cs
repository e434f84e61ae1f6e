namespace BranoMex.DataAbstract
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Data;
  using BranoMex.Common.Collections;
  using BranoMex.DataAbstract.Schema;

  public enum ChangeType
  {
    Insert,
    Update,
    Delete
  }

  /// <summary>
  /// The server's business processor marks a refused change Errored, and the adapters look for
  /// Failed: both name the one status.
  /// </summary>
  public enum ChangeStatus
  {
    Pending,
    Resolved,
    Failed,
    Unchanged,
    Errored = Failed,
    Applied
  }

  public class OnGetOriginalRowEventEventArgs : EventArgs
  {
    public object[] DataRowValues { get; set; }
  }

  /// <summary>
  /// The values of one side (old or new) of a change, one per delta field, found by position or by
  /// field name. Values not set are null.
  /// </summary>
  public class DeltaValues
  {
    private readonly Delta fDelta;
    private readonly object[] fValues;

    internal DeltaValues(Delta delta)
    {
      fDelta = delta;
      fValues = new object[delta.DeltaFields.Length];
    }

    public int Count
    {
      get { return fValues.Length; }
    }

    private int IndexOf(string fieldName)
    {
      int result = fDelta.GetFieldIndexInValueArray(fieldName);
      if (result < 0)
        throw new DAException("Field {0} is not part of delta {1}", fieldName, fDelta.Name);
      return result;
    }

    public object this[int index]
    {
      get { return fValues[index]; }
      set { fValues[index] = (value is DBNull) ? null : value; }
    }

    public object this[string fieldName]
    {
      get { return fValues[IndexOf(fieldName)]; }
      set { this[IndexOf(fieldName)] = value; }
    }

    public object get_Values(int index) { return this[index]; }
    public object get_Values(string fieldName) { return this[fieldName]; }
    public void set_Values(int index, object value) { this[index] = value; }
    public void set_Values(string fieldName, object value) { this[fieldName] = value; }

    internal object[] ToArray()
    {
      return (object[])fValues.Clone();
    }
  }

  /// <summary>
  /// One inserted, updated or deleted row: its old and new values, and how the server handled it.
  /// </summary>
  public class DeltaChange
  {
    private readonly Delta fDelta;
    private readonly int fChangeID;
    private readonly DeltaValues fOldValues;
    private readonly DeltaValues fNewValues;
    private object[] fOriginalRow;

    public OnGetOriginalRowEventHandler OnGetOriginalRow;

    public DeltaChange(Delta delta, int changeId)
    {
      fDelta = delta;
      fChangeID = changeId;
      fOldValues = new DeltaValues(delta);
      fNewValues = new DeltaValues(delta);
    }

    public Delta Delta { get { return fDelta; } }
    public int ChangeID { get { return fChangeID; } }
    public ChangeType Type { get; set; }
    public ChangeStatus Status { get; set; }
    public string Message { get; set; }
    public DeltaValues OldValues { get { return fOldValues; } }
    public DeltaValues NewValues { get { return fNewValues; } }

    public int Count
    {
      get { return fNewValues.Count; }
    }

    /// <summary>
    /// The values of the original row, asked once from OnGetOriginalRow; null without a handler.
    /// </summary>
    public object[] OriginalRow
    {
      get
      {
        if (fOriginalRow == null && OnGetOriginalRow != null)
        {
          OnGetOriginalRowEventEventArgs e = new OnGetOriginalRowEventEventArgs();
          OnGetOriginalRow(this, e);
          fOriginalRow = e.DataRowValues;
        }
        return fOriginalRow;
      }
    }

    internal DeltaChange CloneTo(Delta delta)
    {
      DeltaChange result = new DeltaChange(delta, fChangeID);
      result.Type = Type; result.Status = Status; result.Message = Message;
      result.OnGetOriginalRow = OnGetOriginalRow;
      for (int i = 0; i < fOldValues.Count; i++)
      {
        result.fOldValues[i] = fOldValues[i];
        result.fNewValues[i] = fNewValues[i];
      }
      return result;
    }
  }

  /// <summary>
  /// The pending changes of one table, named after it. Values are kept for the delta fields of the
  /// table schema (see SchemaFieldCollection.GetDeltaFields).
  /// </summary>
  public class Delta : NamedObject, IEnumerable<DeltaChange>, ICloneable
  {
    private readonly SchemaDataTable fSchema;
    private readonly SchemaField[] fDeltaFields;
    private readonly List<DeltaChange> fChanges = new List<DeltaChange>();

    public Delta(SchemaDataTable schema) : base(schema.Name, null)
    {
      fSchema = schema;
      fDeltaFields = schema.Fields.GetDeltaFields();
    }

    /// <summary>
    /// Collects the added, modified and deleted rows of the table. The table's schema is taken
    /// from its "Schema" extended property, or derived from its columns.
    /// </summary>
    public Delta(DataTable table) : this(GetTableSchema(table))
    {
      Name = table.TableName;
      int[] columns = new int[fDeltaFields.Length];
      for (int i = 0; i < fDeltaFields.Length; i++)
        columns[i] = table.Columns.IndexOf(fDeltaFields[i].Name);

      foreach (DataRow row in table.Rows)
      {
        ChangeType type;
        switch (row.RowState)
        {
          case DataRowState.Added: type = ChangeType.Insert; break;
          case DataRowState.Modified: type = ChangeType.Update; break;
          case DataRowState.Deleted: type = ChangeType.Delete; break;
          default: continue;
        }
        DeltaChange change = Add(fChanges.Count + 1);
        change.Type = type;
        for (int i = 0; i < columns.Length; i++)
        {
          if (columns[i] < 0)
            continue;
          if (type != ChangeType.Insert)
            change.OldValues[i] = row[columns[i], DataRowVersion.Original];
          if (type != ChangeType.Delete)
            change.NewValues[i] = row[columns[i], DataRowVersion.Current];
        }
      }
    }

    private static SchemaDataTable GetTableSchema(DataTable table)
    {
      SchemaDataTable result = table.ExtendedProperties[SchemaConsts.ExtPropertySchemaName] as SchemaDataTable;
      return result ?? BranoMex.DataAbstract.Schema.Schema.DeriveDataTableSchema(table);
    }

    public SchemaDataTable Schema { get { return fSchema; } }

    internal SchemaField[] DeltaFields { get { return fDeltaFields; } }

    /// <summary>
    /// Names of the fields a streamed delta carried; null when it carried all.
    /// </summary>
    public string[] FieldsFilter { get; set; }

    /// <summary>
    /// True when only changed and key values were sent.
    /// </summary>
    public bool IsReduced { get; set; }

    public int Count { get { return fChanges.Count; } }

    public DeltaChange this[int index]
    {
      get { return fChanges[index]; }
      set { fChanges[index] = value; }
    }

    public DeltaChange get_Changes(int index) { return fChanges[index]; }

    public DataType get_FieldTypes(int index) { return fDeltaFields[index].DataType; }

    /// <summary>
    /// Position of the field's values in OldValues and NewValues, or -1.
    /// </summary>
    public int GetFieldIndexInValueArray(string fieldName)
    {
      for (int i = 0; i < fDeltaFields.Length; i++)
        if (string.Equals(fDeltaFields[i].Name, fieldName, StringComparison.OrdinalIgnoreCase))
          return i;
      return -1;
    }

    public DeltaChange Add(int changeId)
    {
      DeltaChange result = new DeltaChange(this, changeId);
      fChanges.Add(result);
      return result;
    }

    public void Add(DeltaChange change)
    {
      fChanges.Add(change.Delta == this ? change : change.CloneTo(this));
    }

    public void Remove(DeltaChange change)
    {
      fChanges.Remove(change);
    }

    public void RemoveAt(int index)
    {
      fChanges.RemoveAt(index);
    }

    public void Clear()
    {
      fChanges.Clear();
    }

    /// <summary>
    /// Drops updates that change no value.
    /// </summary>
    public void RemoveUnnecessaryChanges()
    {
      for (int i = fChanges.Count - 1; i >= 0; i--)
      {
        DeltaChange change = fChanges[i];
        if (change.Type != ChangeType.Update)
          continue;
        bool changed = false;
        for (int j = 0; j < change.Count && !changed; j++)
          changed = !object.Equals(change.OldValues[j], change.NewValues[j])
            && !(change.OldValues[j] is byte[] && change.NewValues[j] is byte[]
              && ((IStructuralEquatable)change.OldValues[j]).Equals(change.NewValues[j], StructuralComparisons.StructuralEqualityComparer));
        if (!changed)
          fChanges.RemoveAt(i);
      }
    }

    public object Clone()
    {
      Delta result = new Delta(fSchema);
      result.Name = Name;
      result.FieldsFilter = FieldsFilter;
      result.IsReduced = IsReduced;
      foreach (DeltaChange change in fChanges)
        result.fChanges.Add(change.CloneTo(result));
      return result;
    }

    public IEnumerator<DeltaChange> GetEnumerator()
    {
      return fChanges.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return fChanges.GetEnumerator();
    }
  }
}
