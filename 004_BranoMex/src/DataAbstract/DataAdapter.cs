using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;

using BranoMex.SDK;
using BranoMex.SDK.Types;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;

namespace BranoMex.DataAbstract
{
  /// <summary>
  /// What the adapter is busy with.
  /// </summary>
  public enum DataAdapterStatus
  {
    Idle,
    Updating,
    Filling,
    FillingSchema
  }

  /// <summary>
  /// What Update does when the server refuses changes: nothing more, raise
  /// DAUpdatesFailedException, show a reconcile dialog, or both.
  /// </summary>
  public enum FailureBehavior
  {
    None,
    RaiseException,
    ShowReconcileDialog,
    Both
  }

  /// <summary>
  /// Marks the adapters that talk to a remote Data Abstract service.
  /// </summary>
  public interface IBaseRemoteDataAdapter
  {
  }

  public class RemoteDataAdapterFillDataSetEventArgs : RemoteDataAdapterEventArgs
  {
    private readonly TableRequestInfo[] fTableRequests;

    public RemoteDataAdapterFillDataSetEventArgs(BaseDataAdapter dataAdapter, DataSet ds, string[] tableNames, TableRequestInfo[] tableRequests)
      : base(dataAdapter, ds, tableNames)
    {
      fTableRequests = tableRequests;
    }

    public TableRequestInfo[] TableRequests
    {
      get { return fTableRequests; }
    }
  }

  /// <summary>
  /// Fills DataSets and tables from a Data Abstract service and sends their changes back as deltas.
  /// Descendants say how requests travel (remote or local); this class holds the Fill and Update
  /// logic and the merging of the server's answer into the tables. Constructing one needs a
  /// licence, unless a descendant asks to avoid the check.
  /// </summary>
  [LicenseProvider(typeof(ROLicenseProvider))]
  public abstract class DataAdapter : BaseDataAdapter
  {
    private License fLicense;

    protected DataAdapter() : this(false)
    {
    }

    protected DataAdapter(bool avoidLicenseCheck) : base(avoidLicenseCheck)
    {
      if (!avoidLicenseCheck)
        fLicense = LicenseManager.Validate(GetType(), this);
    }

    protected DataAdapter(IContainer container) : base(container)
    {
      if (container != null)
        container.Add(this);
      fLicense = LicenseManager.Validate(GetType(), this);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && fLicense != null)
      {
        fLicense.Dispose();
        fLicense = null;
      }
      base.Dispose(disposing);
    }

    #region Events and triggers
    public event EventHandler<RemoteDataAdapterFillDataSetEventArgs> BeforeFillDataSet;
    public event EventHandler<RemoteDataAdapterFillDataSetEventArgs> AfterFillDataSet;
    public event EventHandler<RemoteDataAdapterDataTableEventArgs> BeforeFillDataTable;
    public event EventHandler<RemoteDataAdapterDataTableEventArgs> AfterFillDataTable;

    protected void TriggerBeforeFillDataSet(RemoteDataAdapterFillDataSetEventArgs e)
    {
      if (BeforeFillDataSet != null)
        BeforeFillDataSet(this, e);
    }

    protected void TriggerAfterFillDataSet(RemoteDataAdapterFillDataSetEventArgs e)
    {
      if (AfterFillDataSet != null)
        AfterFillDataSet(this, e);
    }

    protected void TriggerBeforeFillDataTable(RemoteDataAdapterDataTableEventArgs e)
    {
      if (BeforeFillDataTable != null)
        BeforeFillDataTable(this, e);
    }

    protected void TriggerAfterFillDataTable(RemoteDataAdapterDataTableEventArgs e)
    {
      if (AfterFillDataTable != null)
        AfterFillDataTable(this, e);
    }

    protected virtual void CheckReferences() { }
    protected virtual void DoBeforeUpdateDataSet(DataSet dataset) { }
    protected virtual void DoAfterUpdateDataSet(DataSet dataset) { }
    protected virtual void DoAfterFillDataTableSchema(DataSet dataset, DataTable table) { }
    protected virtual void DoBeforeMergeDelta(DataTable table, Delta delta) { }
    protected virtual void DoAfterMergeDelta(DataTable table, Delta delta) { }
    protected virtual void DoAfterUpdateFailure(DataSet dataset, string[] tableNames, List<DeltaChange> changes, string failureMessage) { }
    #endregion

    #region Abstract members
    /// <summary>
    /// True when the schema request answers with a binary data packet (table schemas) rather than
    /// the schema's XML.
    /// </summary>
    protected abstract bool GetSchemaResultIsBinary { get; }

    protected abstract void InternalFillSchema(DataSet dataset, Binary schema, string[] tableNames);

    protected abstract void SendFillRequest(DataSet dataset, string[] tableNames, TableRequestInfo[] tableRequests,
      WhereExpression[] whereClauses, bool applySchema, IList<string> tablesThatNeedSchema);

    protected abstract void SendFillRequest(DataTable table, TableRequestInfo tableRequest, WhereExpression whereClause, bool applySchema);
    #endregion

    #region Fill
    private static string[] GetTableNames(DataSet dataset)
    {
      string[] result = new string[dataset.Tables.Count];
      for (int i = 0; i < result.Length; i++)
        result[i] = dataset.Tables[i].TableName;
      return result;
    }

    public void Fill(DataSet dataset)
    {
      Fill(dataset, GetTableNames(dataset), null, false);
    }

    public void Fill(DataSet dataset, bool applySchema)
    {
      Fill(dataset, GetTableNames(dataset), null, applySchema);
    }

    public void Fill(DataSet dataset, string[] tableNames)
    {
      Fill(dataset, tableNames, null, false);
    }

    public void Fill(DataSet dataset, string[] tableNames, bool applySchema)
    {
      Fill(dataset, tableNames, null, applySchema);
    }

    /// <summary>
    /// Fills the named tables of the data set, one where clause per table (or none). Tables that
    /// have no columns yet get their schema from the server whatever applySchema says.
    /// </summary>
    public void Fill(DataSet dataset, string[] tableNames, WhereExpression[] whereClauses, bool applySchema)
    {
      if (dataset == null)
        throw new ArgumentNullException("dataset");
      if (tableNames == null || tableNames.Length == 0)
        throw new DAException("No tables to fill in dataset {0}", dataset.DataSetName);
      CheckAdapterSettings();
      CheckReferences();

      List<string> tablesThatNeedSchema = new List<string>();
      foreach (string tableName in tableNames)
      {
        DataTable table = dataset.Tables[tableName];
        if (table == null || table.Columns.Count == 0)
          tablesThatNeedSchema.Add(tableName);
      }

      EnterCriticalSection(DataAdapterStatus.Filling);
      try
      {
        SendFillRequest(dataset, tableNames, null, whereClauses, applySchema, tablesThatNeedSchema);
      }
      finally
      {
        ExitCriticalSection();
      }
      foreach (string tableName in tablesThatNeedSchema)
        DoAfterFillDataTableSchema(dataset, dataset.Tables[tableName]);
    }

    public void Fill(DataTable table)
    {
      Fill(table, (WhereExpression)null, false);
    }

    public void Fill(DataTable table, bool applySchema)
    {
      Fill(table, (WhereExpression)null, applySchema);
    }

    public void Fill(DataTable table, WhereExpression whereClause)
    {
      Fill(table, whereClause, false);
    }

    public void Fill(DataTable table, WhereExpression whereClause, bool applySchema)
    {
      InternalFill(table, null, whereClause, applySchema);
    }

    public void Fill(DataTable table, TableRequestInfo tableRequest, bool applySchema)
    {
      InternalFill(table, tableRequest, null, applySchema);
    }

    private void InternalFill(DataTable table, TableRequestInfo tableRequest, WhereExpression whereClause, bool applySchema)
    {
      if (table == null)
        throw new ArgumentNullException("table");
      CheckAdapterSettings();
      CheckReferences();
      EnterCriticalSection(DataAdapterStatus.Filling);
      try
      {
        SendFillRequest(table, tableRequest, whereClause, applySchema || table.Columns.Count == 0);
      }
      finally
      {
        ExitCriticalSection();
      }
    }

    /// <summary>
    /// Creates (or completes) the named tables of the data set from the server's table schemas,
    /// without rows; all tables of the schema when tableNames is null.
    /// </summary>
    public void FillSchema(DataSet dataset, string[] tableNames)
    {
      if (dataset == null)
        throw new ArgumentNullException("dataset");
      CheckAdapterSettings();
      CheckReferences();
      if (!GetSchemaResultIsBinary)
        throw new DAException("The schema request of this adapter does not return table schemas");
      EnterCriticalSection(DataAdapterStatus.FillingSchema);
      try
      {
        InternalFillSchema(dataset, ReadStreamerSchema(), tableNames);
      }
      finally
      {
        ExitCriticalSection();
      }
      foreach (DataTable table in dataset.Tables)
        DoAfterFillDataTableSchema(dataset, table);
    }

    public void FillSchema(DataSet dataset)
    {
      FillSchema(dataset, null);
    }
    #endregion

    #region Update
    public void Update(DataSet dataset)
    {
      Update(dataset, GetTableNames(dataset));
    }

    public void Update(DataTable table)
    {
      if (table.DataSet != null)
        Update(table.DataSet, new string[] { table.TableName });
      else
        InternalUpdateTables(null, new DataTable[] { table });
    }

    /// <summary>
    /// Sends the pending changes of the named tables as deltas and merges the server's answer:
    /// refreshed values go into the rows, applied changes are accepted and refused ones are marked
    /// with their error and reported as FailureBehavior says.
    /// </summary>
    public void Update(DataSet dataset, string[] tableNames)
    {
      if (dataset == null)
        throw new ArgumentNullException("dataset");
      List<DataTable> tables = new List<DataTable>();
      foreach (string tableName in tableNames)
      {
        DataTable table = dataset.Tables[tableName];
        if (table == null)
          throw new DAException("Cannot find table {0} in the local dataset.", tableName);
        tables.Add(table);
      }
      InternalUpdateTables(dataset, tables.ToArray());
    }

    private void InternalUpdateTables(DataSet dataset, DataTable[] tables)
    {
      CheckAdapterSettings();
      CheckReferences();
      DoBeforeUpdateDataSet(dataset);

      List<Delta> deltas = new List<Delta>();
      List<DataTable> changedTables = new List<DataTable>();
      foreach (DataTable table in tables)
      {
        Delta delta = new Delta(table);
        if (delta.Count == 0)
          continue;
        deltas.Add(delta);
        changedTables.Add(table);
      }
      if (deltas.Count == 0)
        return;

      InternalUpdate(deltas.ToArray());

      List<DeltaChange> failures = new List<DeltaChange>();
      StringBuilder failureMessage = new StringBuilder();
      for (int i = 0; i < deltas.Count; i++)
      {
        DoBeforeMergeDelta(changedTables[i], deltas[i]);
        MergeTableDelta(changedTables[i], deltas[i], AcceptChangesDuringUpdate, false);
        DoAfterMergeDelta(changedTables[i], deltas[i]);
        CheckFailures(deltas[i], failures, failureMessage);
      }

      string[] tableNames = new string[changedTables.Count];
      for (int i = 0; i < tableNames.Length; i++)
        tableNames[i] = changedTables[i].TableName;
      if (failures.Count > 0)
      {
        DoAfterUpdateFailure(dataset, tableNames, failures, failureMessage.ToString());
        if (FailureBehavior == FailureBehavior.RaiseException || FailureBehavior == FailureBehavior.Both)
          throw new DAUpdatesFailedException("One or more updates failed to apply on the server.\r\n\r\n" + failureMessage, failures.ToArray());
      }
      DoAfterUpdateDataSet(dataset);
    }
    #endregion

    #region Merging deltas
    private static bool SameValue(object a, object b)
    {
      if (a == null || a is DBNull)
        return b == null || b is DBNull;
      if (b == null || b is DBNull)
        return false;
      if (a is byte[] && b is byte[])
        return System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(a, b);
      if (a.GetType() != b.GetType() && a is IConvertible && b is IConvertible)
      {
        try
        {
          b = Convert.ChangeType(b, a.GetType(), System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
          return false;
        }
      }
      return a.Equals(b);
    }

    /// <summary>
    /// The row whose key fields (all delta fields when the schema has no key) hold the change's
    /// values, or null. Old values are compared with the rows' original version.
    /// </summary>
    private static DataRow FindRow(DataTable table, Delta delta, DeltaValues values, DataRowVersion version)
    {
      SchemaField[] keys = delta.Schema.Fields.GetPrimaryKeyFields();
      if (keys.Length == 0)
        keys = delta.DeltaFields;
      foreach (DataRow row in table.Rows)
      {
        if (!row.HasVersion(version))
          continue;
        bool match = true;
        foreach (SchemaField key in keys)
        {
          int column = table.Columns.IndexOf(key.Name);
          if (column < 0)
            continue;
          if (!SameValue(row[column, version], values[key.Name]))
          {
            match = false;
            break;
          }
        }
        if (match)
          return row;
      }
      return null;
    }

    private static void SetValue(DataRow row, int column, object value)
    {
      DataColumn dataColumn = row.Table.Columns[column];
      bool readOnly = dataColumn.ReadOnly;
      dataColumn.ReadOnly = false;
      try
      {
        row[column] = value ?? DBNull.Value;
      }
      finally
      {
        dataColumn.ReadOnly = readOnly;
      }
    }

    /// <summary>
    /// Merges a delta into its table. With applyChanges the delta's changes are made on the table
    /// as pending changes (inserted, updated and deleted rows), as a briefcase reloads them.
    /// Without it the table already holds the changes, and the server's answer is merged: values
    /// the server sent for applied changes go into the rows and refused changes mark their rows
    /// with the error. With acceptChanges the merged rows are accepted afterwards.
    /// </summary>
    public static void MergeTableDelta(DataTable table, Delta delta, bool acceptChanges, bool applyChanges)
    {
      SchemaField[] fields = delta.DeltaFields;
      int[] columns = new int[fields.Length];
      for (int i = 0; i < fields.Length; i++)
        columns[i] = table.Columns.IndexOf(fields[i].Name);

      // The rows the delta was made from, in the order Delta(DataTable) numbered them.
      List<DataRow> changedRows = new List<DataRow>();
      if (!applyChanges)
        foreach (DataRow row in table.Rows)
          if (row.RowState != DataRowState.Unchanged)
            changedRows.Add(row);

      bool constraints = table.DataSet != null && table.DataSet.EnforceConstraints;
      if (table.DataSet != null)
        table.DataSet.EnforceConstraints = false;
      List<DataRow> toAccept = new List<DataRow>();
      try
      {
        foreach (DeltaChange change in delta)
        {
          DataRow row;
          if (applyChanges)
          {
            switch (change.Type)
            {
              case ChangeType.Insert:
                row = table.NewRow();
                for (int i = 0; i < columns.Length; i++)
                  if (columns[i] >= 0 && change.NewValues[i] != null)
                    SetValue(row, columns[i], change.NewValues[i]);
                table.Rows.Add(row);
                break;
              case ChangeType.Update:
                row = FindRow(table, delta, change.OldValues, DataRowVersion.Original);
                if (row == null)
                  throw new DAException("Row to update not found in table {0}", table.TableName);
                // In a reduced delta values that did not change are missing on both sides;
                // a value present only on the old side was changed to null.
                for (int i = 0; i < columns.Length; i++)
                  if (columns[i] >= 0 && (change.NewValues[i] != null || change.OldValues[i] != null))
                    SetValue(row, columns[i], change.NewValues[i]);
                break;
              case ChangeType.Delete:
                row = FindRow(table, delta, change.OldValues, DataRowVersion.Original);
                if (row == null)
                  throw new DAException("Row to delete not found in table {0}", table.TableName);
                row.Delete();
                break;
              default:
                continue;
            }
            if (acceptChanges)
              toAccept.Add(row);
            continue;
          }

          int index = change.ChangeID - 1;
          row = (index >= 0 && index < changedRows.Count) ? changedRows[index] : null;
          if (row == null)
            row = change.Type == ChangeType.Delete
              ? FindRow(table, delta, change.OldValues, DataRowVersion.Original)
              : FindRow(table, delta, change.NewValues, DataRowVersion.Current);
          if (row == null)
            continue;
          if (change.Status == ChangeStatus.Failed)
          {
            row.RowError = change.Message;
            continue;
          }
          if (change.Type != ChangeType.Delete && row.RowState != DataRowState.Deleted)
            for (int i = 0; i < columns.Length; i++)
              if (columns[i] >= 0 && change.NewValues[i] != null && !SameValue(row[columns[i]], change.NewValues[i]))
                SetValue(row, columns[i], change.NewValues[i]);
          if (acceptChanges)
            toAccept.Add(row);
        }
        foreach (DataRow row in toAccept)
          row.AcceptChanges();
      }
      finally
      {
        if (table.DataSet != null)
          table.DataSet.EnforceConstraints = constraints;
      }
    }
    #endregion
  }
}
