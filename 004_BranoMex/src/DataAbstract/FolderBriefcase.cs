namespace BranoMex.DataAbstract
{
  using System.Collections.Generic;
  using System.Data;
  using System.IO;
  using System.Xml;
  using BranoMex.SDK;
  using BranoMex.SDK.Helpers;

  /// <summary>
  /// This class represents a briefcase, embodied within a disk folder
  /// </summary>
  public partial class FolderBriefcase : Briefcase
  {
    #region public constructors
    /// <summary>
    /// Creates a new instance of FolderBriefcase with specified folder name
    /// </summary>
    /// <param name="folderName">name of the folder</param>
    public FolderBriefcase(string folderName)
      : this(folderName, false)
    {
    }
    #endregion

    #region public methods
    /// <summary>
    /// reads the briefcase from disk
    /// </summary>
    public override void ReadBriefcase()
    {
      //
      // This should have been done by default implementation of
      // IsDataTableLoaded, which will cause LoadTable to be invoked, and
      // therefore all tables (assumption # 1) will be loaded, but this is
      // not enough for us, because we care about data tables loaded relation
      // with "deltas" on the disk, and then later when we are saving
      // changes to disk, we need to know which deltas "were there" and
      // which tables "were there", because the user may delete it
      // ocassionally, so we can't really tell the difference between was there
      // a table before, was it loaded and not applied any changes, or was it
      // just not loaded all along.
      // 

      if (!Directory.Exists(FileName))
      {
        // A missing folder gives an empty briefcase with no error.
        return;
      }

      ReadProperties();

      // Each "*.daBriefcase" file is one table, named after the file, so "Orders.daBriefcase"
      // loads as table "Orders".
      string[] files = Directory.GetFiles(FileName,
        string.Format("*{0}", DEFAULT_FILE_EXTENSION));

      if (files != null)
      {
        for (int iIndex = 0; iIndex < files.Length; ++iIndex)
        {
          string filename = files[iIndex];
          AddTable(LoadTable(Path.GetFileNameWithoutExtension(filename)));
        }
      }
    }

    /// <summary>
    /// writes the briefcase on the disk
    /// </summary>
    public override void WriteBriefcase()
    {
      WriteProperties();
      WriteAllTables();
    }
    #endregion

    #region private methods
    /// <summary>
    /// writes all opened tables on the disk
    /// </summary>
    private void WriteAllTables()
    {
      string[] tables = TableNames;
      if (tables != null)
      {
        for (int iIndex = 0; iIndex < tables.Length; iIndex++)
        {
          // Tables never loaded are skipped, so their files on disk stay as they were.
          if (IsDataTableLoaded(tables[iIndex]) == true)
          {
            WriteTable(FindTable(tables[iIndex]));
          }
        }
      }
    }

    /// <summary>
    /// writes table on the disk
    /// </summary>
    /// <param name="table">table to be written</param>
    private void WriteTable(DataTable table)
    {
      if( table == null )
      {
        return;
      }

      // Each table is stored as a one-table single-file briefcase in the folder, in the same
      // format ReadBriefcase reads back.
      FileBriefcase innerBriefcase = new FileBriefcase(
        GetTableFileName(table.TableName));
      innerBriefcase.AddTable(table);
      innerBriefcase.WriteBriefcase();
    }

    /// <summary>
    /// writes local properties on the disk
    /// </summary>
    private void WriteProperties()
    {
      XmlDocument properties = new XmlDocument();
      // The document is still empty, so the declaration becomes its first node.
      properties.InsertBefore(properties.CreateXmlDeclaration("1.0", "UTF-8",
        null), properties.DocumentElement);

      // Layout is plist/dict with alternating elements. For example, property "A" = "1" becomes
      // <key>A</key><string>1</string>.
      XmlElement head = properties.CreateElement("plist");
      head.SetAttribute("version", "1.0");

      properties.AppendChild(head);

      XmlElement dict = properties.CreateElement("dict");
      head.AppendChild(dict);

      if (Properties != null)
      {
        foreach (KeyValuePair<string, string> item in Properties)
        {
          XmlElement key = properties.CreateElement("key");
          key.AppendChild(properties.CreateTextNode(item.Key));

          dict.AppendChild(key);

          XmlElement value = properties.CreateElement("string");
          value.AppendChild(properties.CreateTextNode(item.Value));

          dict.AppendChild(value);
        }
      }

      Directory.CreateDirectory(FileName);
      string filename = Path.Combine(FileName, DEFAULT_PROPERTY_FILENAME);

      properties.Save(filename);
    }

    /// <summary>
    /// Reads prperties from the disk
    /// </summary>
    private void ReadProperties()
    {
      string filename = GetPropertiesFileName();
      if (!File.Exists(filename))
      {
        return;
      }

      XmlDocument document = new XmlDocument();
      // External DTDs and entities are not fetched while the file loads.
      document.XmlResolver = null;
      document.Load(filename);

      // The first child of the root element is taken to be the dict, as WriteProperties writes it.
      XmlNode dict = document.DocumentElement.FirstChild;

      XmlNode currentKeyNode = null, currentValueNode = null;

      // Any non-key element counts as the value of the latest key. A value with no key before it
      // is ignored. A key followed directly by another key is dropped. A second value after the
      // same key is passed to Add again with that key.
      foreach (XmlNode node in dict.ChildNodes)
      {
        if (node.Name == "key")
        {
          currentKeyNode = node;
          currentValueNode = null;
        }
        else
        {
          currentValueNode = node;
          if (currentKeyNode != null)
          {
            Properties.Add(currentKeyNode.InnerText, currentValueNode.InnerText);
          }
        }
      }
    }

    /// <summary>
    /// compiles name of the file to store local properties
    /// </summary>
    /// <returns>name of the file</returns>
    private string GetPropertiesFileName()
    {
      return Path.Combine(FileName, DEFAULT_PROPERTY_FILENAME);
    }

    /// <summary>
    /// compiles name of the table file
    /// </summary>
    /// <param name="tableName">name of the table</param>
    /// <returns>name of the file for specified table</returns>
    private string GetTableFileName(string tableName)
    {
      return Path.Combine(FileName,
        string.Format("{0}{1}", tableName, DEFAULT_FILE_EXTENSION));
    }

    #endregion

    #region protected methods
    /// <summary>
    /// Call-back mehtod from the base briecase to load a particular table
    /// </summary>
    /// <param name="name">name of the table to load</param>
    /// <returns>loaded table</returns>
    protected override DataTable LoadTable(string name)
    {
      // Must match GetTableFileName so tables written by WriteTable are found again.
      string fullPathName = Path.Combine(FileName,
        string.Format("{0}{1}", name, DEFAULT_FILE_EXTENSION));

      FileBriefcase innerBriefcase = new FileBriefcase(fullPathName, true);
      DataTable table = innerBriefcase.FindTable(name);
      // Registers the table so it counts as loaded and is written back by WriteAllTables.
      AddTable(table);

      return table;
    }
    #endregion

    #region private constants
    private const string DEFAULT_FILE_EXTENSION = ".daBriefcase";
    private const string DEFAULT_FOLDER_EXTENSION = ".Briefcase";
    private const string DEFAULT_PROPERTY_FILENAME = "Properties.plist";
    #endregion
  } // class FolderBriefcase
} // namespace BranoMex.DataAbstract
