namespace BranoMex.DataAbstract
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.IO;
  using BranoMex.SDK;
  using BranoMex.SDK.Helpers;
  using BranoMex.DataAbstract.Schema;
  using SchemaSystem = BranoMex.DataAbstract.Schema.Schema;

  /// <summary>
  /// This class is a single file based Briefcase implementation.
  /// </summary>
  public partial class FileBriefcase : Briefcase
  {
    #region public constructors
    /// <overloads>
    /// Overloaded. Creates a new instance of FileBriefcase class.
    /// </overloads>
    /// <summary>
    /// Creates a new instance of FileBriefcase class with specified filename
    /// </summary>
    /// <param name="filename">file name of the briefcase</param>
    public FileBriefcase(string filename)
      : this(filename, false)
    {
    }
    #endregion

    #region public methods
    /// <summary>
    /// Reads in the whole briefcase
    /// </summary>
    public override void ReadBriefcase()
    {
      // A missing file is an error here; an empty briefcase is never created on read.
      if (!File.Exists(FileName))
      {
        throw new DAException(string.Format("Briecase '{0}' does not exists.",
          FileName));
      }

      using (Stream stream = new FileStream(FileName, FileMode.Open,
        FileAccess.Read))
      {
        Bin2StreamReader reader = new Bin2StreamReader(stream,
          BinHelpers.DefaultStringEncoding);

        ValidateSignature(reader);

        // File layout: signature, Int32 offset of the table data, Int32 property count, then
        // name/value string pairs, then streamer data starting at that offset.
        int dataPosition = reader.ReadInt32();
        int propertiesCount = reader.ReadInt32();

        for (int iIndex = 0; iIndex < propertiesCount; iIndex++)
        {
          string propertyName = reader.ReadString();
          string propertyValue = reader.ReadString();

          // A repeated property name overwrites the earlier value instead of failing.
          Properties[propertyName] = propertyValue;
        }

        // Seek to the recorded offset so the streamer starts exactly where the table data begins.
        reader.Position = dataPosition;

        Bin2DataStreamer streamer = new Bin2DataStreamer(stream,
          StreamerInitialization.Read);

        foreach (StreamElementInfo elementInfo in streamer.Elements.Values)
        {
          //
          // NOTE: Deltas must be read along with associated tables!
          //
          if (elementInfo.ElementType == StreamElementType.Delta)
          {
            // Skipping deltas here keeps each delta from being loaded twice, because LoadTable
            // reads it right after its table.
            continue;
          }

          AddTable(LoadTable(elementInfo.Name, streamer));
        }
      }
    }

    /// <summary>
    /// Writes out the whole briefcase to a file
    /// </summary>
    public override void WriteBriefcase()
    {
      // Take the names once so the load loop and the write loop cover the same tables.
      string[] tableNames = TableNames;

      /*
       * NOTE: Load all tables to make sure FileBriefcase::LoadTable is called
       * on each of them, and therefore no IDataStreamerItem is duplicated.
       */
      foreach (string tableName in tableNames)
      {
        FindTable(tableName);
      }

      using (Stream stream = new FileStream(FileName, FileMode.Create,
        FileAccess.Write))
      {
        Bin2StreamWriter writer = new Bin2StreamWriter(stream,
          BinHelpers.DefaultStringEncoding);

        writer.WriteChars(BRIEFCASE_SIGNATURE);

        // Remember where the offset slot sits so it can be filled in once the properties' size is
        // known.
        long dataPosition = writer.Position;

        writer.WriteInt32(0); // Data position (to be set later)

        writer.WriteInt32(Properties.Count);

        foreach (KeyValuePair<string, string> item in Properties)
        {
          writer.WriteString(item.Key);
          writer.WriteString(item.Value);
        }

        // The properties end here and table data starts. For example, if they end at byte 40, 40
        // goes into the slot and the writer returns to 40.
        int tablesPosition = (int)writer.Position;

        writer.Position = dataPosition;
        writer.WriteInt32(tablesPosition);
        writer.Position = tablesPosition;

        int iIndex;

        Bin2DataStreamer streamer = new Bin2DataStreamer(stream,
          StreamerInitialization.Write);

        try
        {
          for (iIndex = 0; iIndex < tableNames.Length; iIndex++)
          {
            DataTable table = FindTable(tableNames[iIndex]);

            SchemaDataTable tableSchema =
              table.ExtendedProperties[SchemaConsts.ExtPropertySchemaName] as SchemaDataTable;

            if (tableSchema == null)
            {
              // A table without a "Schema" extended property gets a schema derived from its
              // columns.
              tableSchema = SchemaSystem.DeriveDataTableSchema(table);
            }

            // The pending changes go out as the delta, separate from the table rows.
            streamer.WriteDelta(table, true);

            DataTable changes = table.GetChanges();

            if (changes != null)
            {
              // Rolling back first writes the rows in their original state, so the stored delta
              // can be applied to them again on load. Merging in finally puts the pending changes
              // back even when the write throws.
              try
              {
                table.RejectChanges();
                streamer.WriteDataTable(table, tableSchema, -1, true);
              }
              finally
              {
                table.Merge(changes);
              }
            }
            else
            {
              streamer.WriteDataTable(table, tableSchema, -1, true);
            }
          }

          streamer.FinalizeStreamer();
        }
        finally
        {
          // The streamer is disposed only if it implements IDisposable.
          IDisposable disposable = streamer as IDisposable;
          if (disposable != null)
          {
            disposable.Dispose();
          }
        }
      }
    }
    #endregion

    #region private static methods
    /// <summary>
    /// Reads a data table from a specified streamer
    /// </summary>
    /// <param name="name">name of the data table to load</param>
    /// <param name="streamer">streamer to load the tbale from</param>
    /// <returns>a newly created data table</returns>
    private static DataTable LoadTable(string name, Bin2DataStreamer streamer)
    {
      DataTable table = new DataTable(name);

      // The table must be read first, because the delta is built on the loaded table's structure.
      streamer.ReadDataTable(name, table, true, true);

      Delta delta = new Delta(table);

      streamer.ReadDelta(delta);

      // Merges the stored changes back so the table shows the same pending edits it had when
      // written.
      DataAdapter.MergeTableDelta(table, delta, false, true);

      return table;
    }

    /// <summary>
    /// Validates the briefcase binary stream
    /// </summary>
    /// <param name="reader">data stream to validate</param>
    private static void ValidateSignature(Bin2StreamReader reader)
    {
      // ReadChars returns fewer characters at the end of the stream, so a short file fails the
      // length check.
      char[] signature = reader.ReadChars(BRIEFCASE_SIGNATURE.Length);

      if (signature.Length != BRIEFCASE_SIGNATURE.Length)
      {
        throw new DAException(
          "Invalid signature in stream: \"{0}\", but expected \"{1}\"",
            new string(signature), new string(BRIEFCASE_SIGNATURE));
      }

      for (int iIndex = 0; iIndex < signature.Length; iIndex++)
      {
        if (signature[iIndex] != BRIEFCASE_SIGNATURE[iIndex])
        {
          throw new DAException(
            "Invalid signature in stream: \"{0}\", but expected \"{1}\"",
              new string(signature), new string(BRIEFCASE_SIGNATURE));
        }
      }
    }
    #endregion

    #region protected methods
    protected override DataTable LoadTable(string name)
    {
      // Each call opens the file on its own, so tables can be loaded one at a time on demand.
      using (Stream stream = new FileStream(FileName, FileMode.Open,
        FileAccess.Read))
      {
        return LoadTable(name, new Bin2DataStreamer(stream,
          StreamerInitialization.Read));
      }
    }
    #endregion

    #region private constants
    private const string DEFAULT_FILE_EXTENSION = ".daBriefcase";
    #endregion

    #region private static constants
    private static readonly char[] BRIEFCASE_SIGNATURE =
      new char[] { 'D', 'A', 'B', 'R', 'C', '6', '0', '0' };
    #endregion
  } // class FileBriefcase
} // namespace BranoMex.DataAbstract
