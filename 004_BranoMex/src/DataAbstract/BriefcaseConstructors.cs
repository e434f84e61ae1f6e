namespace BranoMex.DataAbstract
{
  using System.IO;

  public partial class FileBriefcase
  {
    /// <summary>
    /// Creates a FileBriefcase for the file; with readBriefcase the file's tables and properties
    /// are read at once (the file must exist).
    /// </summary>
    public FileBriefcase(string filename, bool readBriefcase)
      : base(filename)
    {
      if (readBriefcase)
        ReadBriefcase();
    }
  }

  public partial class FolderBriefcase
  {
    /// <summary>
    /// Creates a FolderBriefcase for the folder; with readBriefcase the tables and properties found
    /// there are read at once, else the folder is created when missing, ready to be written.
    /// </summary>
    public FolderBriefcase(string folderName, bool readBriefcase)
      : base(folderName)
    {
      if (readBriefcase)
        ReadBriefcase();
      else
        Directory.CreateDirectory(folderName);
    }
  }
}
