/*
 * Adds a Samples submenu under the IDE's Help menu from registry values for the current IDE, and
 * opens a sample HTML page in a viewer window. Register uses each value name as a menu caption and
 * stores the value data, a file path, on the item. OnOpenHtml reads that path back and passes it
 * to ShowSampleFile, which does nothing when the file is missing.
 */
using System.IO;

namespace BranoMex.Everwood.SampleInfo
{
  [EverwoodAddin]
  public class SampleInfo
  {
   public SampleInfo()
   {
   }


   public static void RunSampleInfo(string aProjectFilename)
   {
    // For example, C:\Work\Demo.csproj becomes C:\Work\Demo.sample.html.
    string tFilename = Path.ChangeExtension(aProjectFilename, ".sample.html");
    ShowSampleFile(tFilename);
   }

   public static void ShowSampleFile(string aFilename)
   {
    if(File.Exists(aFilename))
    {
      System.Windows.Forms.Form tViewer = new SampleInfoForm(aFilename);
      tViewer.Show();
    }
   }

   public static void OnOpenHtml(object aSender, MenuEventArgs e)
   {
    ShowSampleFile((string)e.MenuItem.Data);
   }

   public static void Register()
   {
    Microsoft.Win32.RegistryKey tRK = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\BranoMex\Everwood\Samples\" + IdeServices.GlobalIdeServices.IdeNameEx);
    if(tRK != null)
    {
      // Value names are read here, not subkeys, and the submenu is added only when at least one
      // value exists.
      string[] tSubKeys = tRK.GetValueNames();
      if(tSubKeys.Length > 0)
      {
       IMenuServices tMenu = IdeServices.GlobalIdeServices.MenuServices;
       IMenuItem tEverwoodHelpSamples = tMenu.AddMenuItem("EverwoodHelpSamples", "Samples", 20, null, tMenu.HelpMenuItem, MenuPosition.InsertAsLastChild);
       for(int i = 0; i < tSubKeys.Length; i++)
       {
        IMenuItem tMenuItem = tMenu.AddMenuItem("EverwoodHelpSamples"+i.ToString(), tSubKeys[i], -1, new MenuEventHandler(OnOpenHtml), tEverwoodHelpSamples, MenuPosition.InsertAsLastChild);
        tMenuItem.Data = tRK.GetValue(tSubKeys[i]);
       }
      }
    }
   }
  }
}
