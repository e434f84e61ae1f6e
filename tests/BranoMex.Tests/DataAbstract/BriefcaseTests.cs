using System;
using System.Data;
using System.IO;
using BranoMex.DataAbstract;
using Xunit;

namespace BranoMex.Tests.DataAbstract
{
  public class BriefcaseTests : IDisposable
  {
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder.
    /// </summary>
    readonly string fFolder = Path.Combine(Path.GetTempPath(), "briefcase-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
      // Not every test creates the folder, so it is removed only when present.
      if (Directory.Exists(fFolder))
        Directory.Delete(fFolder, true);
    }

    static DataTable MakeChangedTable()
    {
      var table = Bin2StreamTests.MakeTable(Bin2StreamTests.MakeSchema());
      Bin2StreamTests.MakeChanges(table);
      return table;
    }

    [Fact]
    public void FileBriefcaseKeepsTablesPropertiesAndPendingChanges()
    {
      Directory.CreateDirectory(fFolder);
      string file = Path.Combine(fFolder, "data.daBriefcase");
      var table = MakeChangedTable();
      var plain = new DataTable("Plain");
      plain.Columns.Add("Code", typeof(string));
      plain.Columns.Add("Amount", typeof(decimal));
      plain.PrimaryKey = new[] { plain.Columns[0] };
      plain.Rows.Add("A", 1.5m);
      plain.AcceptChanges();
      // Row B stays Added, so the briefcase must keep a pending insert as well as accepted rows.
      plain.Rows.Add("B", 2m);

      var briefcase = new FileBriefcase(file);
      briefcase.AddTable(table);
      briefcase.AddTable(plain);
      briefcase.Properties["Owner"] = "tester";
      briefcase.WriteBriefcase();

      // The second argument reads the existing file instead of starting empty.
      var loaded = new FileBriefcase(file, true);
      Assert.Equal("tester", loaded.Properties["Owner"]);
      Assert.Equal(2, loaded.Count);
      Bin2StreamTests.AssertSameRows(table, loaded.FindTable("Items"));
      Bin2StreamTests.AssertSameRows(plain, loaded.FindTable("Plain"));

      var dataset = new DataSet();
      loaded.Fill(dataset);
      // Fill hands over both rows, including the pending one.
      Assert.Equal(2, dataset.Tables["Plain"].Rows.Count);
    }

    [Fact]
    public void FolderBriefcaseKeepsOneFilePerTable()
    {
      var table = MakeChangedTable();
      var briefcase = new FolderBriefcase(fFolder);
      briefcase.AddTable(table);
      briefcase.Properties["Version"] = "7";
      briefcase.WriteBriefcase();
      // A folder briefcase writes one file per table, named after the table.
      Assert.True(File.Exists(Path.Combine(fFolder, "Items.daBriefcase")));

      var loaded = new FolderBriefcase(fFolder, true);
      Assert.Equal("7", loaded.Properties["Version"]);
      Bin2StreamTests.AssertSameRows(table, loaded.FindTable("Items"));
      // Reading a file briefcase that does not exist throws.
      Assert.Throws<DAException>(() => new FileBriefcase(Path.Combine(fFolder, "none.daBriefcase"), true));
    }

    [Fact]
    public void FolderBriefcaseReadFromAMissingFolderIsWritten()
    {
      var table = MakeChangedTable();
      // Reading from a folder that is not there yet is not an error, and writing then creates it.
      var briefcase = new FolderBriefcase(fFolder, true);
      briefcase.AddTable(table);
      briefcase.WriteBriefcase();

      Bin2StreamTests.AssertSameRows(table, new FolderBriefcase(fFolder, true).FindTable("Items"));
    }
  }
}
