/*
 * Contracts the host IDE implements for add-ins: identity and capability flags, startup messages,
 * menus, files of the active project, and installing an assembly into the component palette.
 */
using System.Reflection;
using Microsoft.Win32;

namespace BranoMex.Everwood {
#region IIdeServices
public interface IIdeServices {

  IMenuServices MenuServices { get; }

  string IdeName { get; }
  string IdeNameEx { get; }
  int IdeVersion { get; }
  string Language { get; }
  bool SupportsDelphiWin32 { get; }
  bool SupportsDotNet { get; }
  bool SupportsChrome { get; }
  bool ChromeInstalled { get; }

  void ShowStartupMessage(string aMessage);

  void Initialize();

  bool OpenSolutionFromFolder(string aFolderName);
}
#endregion IIdeServices

#region IFileServices
public interface IFileServices {

  IProject ActiveProject { get; }
  ISourceFile AddFileToActiveProject(string aName, string aSource, string aSecondarySource, string aFilename);
  ISourceFile AddFileToActiveProject(string aName, string aSource);
}
#endregion IFileServices

#region IPaletteServices
/// <summary>
/// AddinManager reaches this by casting the global IDE services, passing the tab name read from the
/// install registry value.
/// </summary>
public interface IPaletteServices {
  void InstallAssemblyIntoPalette(Assembly aAssembly, string aTabName);
}
#endregion IPaletteServices

} // BranoMex.Everwood

namespace BranoMex.Everwood {
#region IProject, ISourceFile
/// <summary>
/// The host's project and source file, as IFileServices hands them out; no member of them is used here.
/// </summary>
public interface IProject {
}

public interface ISourceFile {
}
#endregion IProject, ISourceFile
} // BranoMex.Everwood
