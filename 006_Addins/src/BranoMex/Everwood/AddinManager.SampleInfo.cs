// Second copy of the class SampleInfo/SampleInfo.cs (BranoMex.Everwood.SampleInfo.SampleInfo), moved
// unchanged out of AddinManager.cs, where it clashed with that namespace. Left out of the build (see README).
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BranoMex.Everwood {

#region SampleInfo
[EverwoodAddin]
public class SampleInfo {

  public
  static void RunSampleInfo(string aProjectFilename) {
	// For example, "C:\p\App.csproj" becomes "C:\p\App.sample.html".
	string aInfoFilename = Path.ChangeExtension(aProjectFilename, ".sample.html");
	ShowSampleFile(aInfoFilename);
  }

  public
  static void ShowSampleFile(string aFilename) {
	// When the page does not exist, nothing is shown.
	if (File.Exists(aFilename)) {
	  Form aForm = new SampleInfoForm(aFilename);
	  aForm.Show();
	}
  }

  public
  static void OnOpenHtml(Object aSender, MenuEventArgs e) {
	// Data must be a string, or the cast throws.
	ShowSampleFile((string)e.MenuItem.Data);
  }

  public
  static void Register() {
	RegistryKey aKey = Registry.CurrentUser.OpenSubKey(@"Software\BranoMex\Everwood\Samples\" + IdeServices.GlobalIdeServices.IdeNameEx);
	if (aKey != null) {
	  string[] aNames = aKey.GetValueNames();
	  if (aNames.Length > 0) {
		IMenuServices aServices = IdeServices.GlobalIdeServices.MenuServices;
		// The Samples menu is added only when the key holds at least one value.
		IMenuItem aItem = aServices.AddMenuItem("EverwoodHelpSamples", "Samples", 20, null, aServices.HelpMenuItem, MenuPosition.InsertAsLastChild);
		for (int i = 0; i < aNames.Length; i++) {
		  // Value names become the captions. Items are named by index, and the value data goes
		  // into Data for OnOpenHtml.
		  IMenuItem aSubItem = aServices.AddMenuItem("EverwoodHelpSamples" + i.ToString(), aNames[i], -1, new MenuEventHandler(OnOpenHtml), aItem, MenuPosition.InsertAsLastChild);
		  aSubItem.Data = aKey.GetValue(aNames[i]);
		}
	  }
	}
  }
}
#endregion SampleInfo

} // BranoMex.Everwood
