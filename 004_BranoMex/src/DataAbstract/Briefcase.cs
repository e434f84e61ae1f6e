/*
 * Holds a set of DataTables keyed by name, plus string properties, and leaves reading, writing and
 * loading a table to derived classes. A table can be registered as a placeholder with a null
 * entry. It is loaded through LoadTable only when FindTable first asks for it, and the loaded
 * table then replaces the placeholder. FindTable hands out copies, and Fill pushes the rows of
 * chosen tables into a DataSet, reusing tables that are already there.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace BranoMex.DataAbstract {
  public abstract class Briefcase {
    private readonly string fFileName;
    private readonly IDictionary<string, string> fProperties;
    /// <summary>
    /// Keyed by table name; a null value marks a table that is known but not yet loaded.
    /// </summary>
    private readonly IDictionary<string, DataTable> fTables;
    protected Briefcase(string filename) {
      fFileName = filename;
      fTables = new Dictionary<string,DataTable>();
      fProperties = new Dictionary<string,string>();
    }
    protected abstract DataTable LoadTable(string name);
    public abstract void ReadBriefcase();
    public abstract void WriteBriefcase();
    public string[] TableNames {
      get {
        string[] result = new string[fTables.Count];
        fTables.Keys.CopyTo(result, 0);
        return result;
      }
    }
    public int Count {
      get {
        return fTables.Count;
      }
    }
    /// <summary>
    /// Registers a name without data so FindTable loads it later; any entry already under this name
    /// is overwritten with null.
    /// </summary>
    protected void AddTablePlaceholder(string name) {
      fTables[name] = null;
    }
    protected bool IsDataTableLoaded(string name) {
      if (!fTables.ContainsKey(name))
        throw new ArgumentException(string.Format("Table {0} does not belong to this Briefcase", name));
      return (fTables[name] != null);
    }
    public string FileName {
      get { return fFileName; }
    }
    public IDictionary<string, string> Properties {
      get { return fProperties; }
    }
    /// <summary>
    /// Stores the table under its TableName, replacing any table already held under that name.
    /// </summary>
    public void AddTable(DataTable table) {
      if (table == null)
        throw new ArgumentException("Table should be assigned");
      fTables[table.TableName] = table;
    }
    public void RemoveTable(string name) {
      if (string.IsNullOrEmpty(name) || !fTables.ContainsKey(name))
        throw new ArgumentException(string.Format("Table {0} does not belong to this Briefcase", name));
      fTables.Remove(name);
    }
    public void Clear() {
      fTables.Clear();
      fProperties.Clear();
    }
    [Obsolete("Use the FindTable(String) method instead.")]
    public DataTable TableNamed(string name) {
      return this.FindTable(name);
    }
    /// <summary>
    /// Returns a copy, so changes by the caller never reach the held table; on a null entry the
    /// table is loaded once, stored, and then copied.
    /// </summary>
    public DataTable FindTable(string name) {
      if (!fTables.ContainsKey(name))
        throw new ArgumentException(string.Format("Table {0} does not belong to this Briefcase", name));
      DataTable result = fTables[name];
      if (result != null) {
        return result.Copy();
      } else {
        result = LoadTable(name);
        AddTable(result);
        return result.Copy();
      }
    }
    public void Fill(DataSet dataset) {
      this.Fill(dataset, this.TableNames);
    }
    public void Fill(DataSet dataset, string[] tables) {
      if (dataset == null)
        throw new ArgumentException("DataSet should be assigned");
      // Constraints stay off during the load and are restored in finally, even if a table fails to
      // import.
      bool oldConstraints = dataset.EnforceConstraints;
      try {
        dataset.EnforceConstraints = false;
        foreach (string tableName in tables ?? new string[0])
        {
            DataTable table;
            DataTable source = this.FindTable(tableName);
            // An existing DataSet table keeps its schema and loses its rows; otherwise Clone
            // copies only the source schema, and the rows come from the ImportRow loop.
            if (dataset.Tables.Contains(tableName)) {
                table = dataset.Tables[tableName];
                table.Clear();
            } else {
                table = source.Clone();
                dataset.Tables.Add(table);
            }
            
            table.BeginLoadData();
            try
            {
                int rowCount = source.Rows.Count;
                for (int i = 0; i < rowCount; i++)
                    table.ImportRow(source.Rows[i]);
            }
            finally
            {
                table.EndLoadData();
            }
        }
      } finally {
        dataset.EnforceConstraints = oldConstraints;
      }
    }
  }
}
