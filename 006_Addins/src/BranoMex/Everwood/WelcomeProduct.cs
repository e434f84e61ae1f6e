/*
 * Data holders for a welcome screen: product entries that sort by their Order field, and folder
 * entries that show a display name.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BranoMex.Everwood {
#region WelcomeProduct
internal class WelcomeProduct : IComparable {
  public string					Name;
  public string					HideFor;
  public Image					Image;
  public int					Order;
  public string					InstalledVersion;
  public string					VideoUrl;
  public string					DevCenterUrl;
  public RegistryKey			RegistryKey;
  public Panel					Panel;

  #region IComparable

  /// <summary>
  /// Sorts ascending by Order. obj must be a WelcomeProduct, or the cast throws.
  /// </summary>
  public int CompareTo(object obj) {
	return Order.CompareTo(((WelcomeProduct)obj).Order);
  }
  #endregion
}
#endregion WelcomeProduct

#region FolderInfo
internal class FolderInfo {

  public string Folder;
  private string fDisplayName;

  /// <summary>
  /// The display name defaults to the last path segment, so Samples\Demo shows as Demo.
  /// </summary>
  public FolderInfo(string aFolder) {
	Folder = aFolder;
	fDisplayName = Path.GetFileName(Folder);
  }

  public FolderInfo(string aFolder, string aDislayName) {
	Folder = aFolder;
	fDisplayName = aDislayName;
  }

  public override string ToString() {
	return fDisplayName;
  }

}
#endregion FolderInfo

} // BranoMex.Everwood
