/*
 * Loads and installs add-in assemblies whose file paths are stored as value names under per-user
 * registry keys. After loading, it calls a public static method on each exported type that carries
 * an exact marker attribute: Register for EverwoodAddinAttribute, or Install for
 * EverwoodInstallerAttribute. Installing also hands the assembly and the value's data to the
 * palette services, then deletes the value. If installing throws, a Windows Forms timer retries it
 * up to five times. The file also defines menu contracts, a base class that makes the Everwood
 * submenu under Tools, and a singleton that formats resource strings.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BranoMex.Everwood {

#region AddinManager
public class AddinManager {

	/// <summary>
	/// Counts timer retries for the whole process and is never reset, so at most five retries run
	/// in total, not five per failure.
	/// </summary>
	private
	static int			fRetryCount = 0;

	public
	static void Initialize() {
	  // Adds this assembly's own folder to the domain's private probing path, so assemblies placed
	  // beside it can be found.
	  AppDomain.CurrentDomain.AppendPrivatePath(Path.GetDirectoryName(typeof(AddinManager).Assembly.Location));
	}

	/// <summary>
	/// Walks the control and all of its descendants depth-first and turns on
	/// UseVisualStyleBackColor for buttons and tab pages. The property is found by reflection and
	/// is skipped when the type does not have it.
	/// </summary>
	public
	static void SetV2VisualStyles(Control aControl) {
		if(aControl == null) return;
		if(aControl is ButtonBase || aControl is TabPage) {
			PropertyInfo aProp = aControl.GetType().GetProperty("UseVisualStyleBackColor");
			if(aProp != null)
				aProp.SetValue(aControl, true, null);
		}
		if(aControl.Controls == null) return;
		for(int i = 0; i < aControl.Controls.Count; i++)
			SetV2VisualStyles(aControl.Controls[i]);
	}

	/// <summary>
	/// Calls the public static parameterless Register method on every exported type that carries
	/// EverwoodAddinAttribute. The type check is exact, so a subclass of the attribute does not
	/// count. A failure on one type is shown in a message box and the loop goes on.
	/// </summary>
	public
	static void InitializeAssembly(Assembly aAssembly) {
	  foreach (Type aType in aAssembly.GetExportedTypes()) {
		object[] aAttrs = aType.GetCustomAttributes(true);
		foreach (System.Attribute aAttr in aAttrs) {
		  if (aAttr.GetType() == typeof( EverwoodAddinAttribute)) {
			try {
			  aType.InvokeMember("Register", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, null, null);
			} catch (Exception e) {
			  MessageBox.Show(String.Format("There was a problem initializing Everwood addin '{0}':\n\n({1}) {2}\n\n{3}",
				aType.Name, (e.InnerException ?? e).GetType().FullName, (e.InnerException ?? e).Message, (e.InnerException ?? e).StackTrace
				), "Everwood Addin Manager");
			}
		  }
		}
	  }
	}

	/// <summary>
	/// Shows a startup message and hands the assembly and aValue (the palette tab name) to the
	/// palette services. It then calls public static Install on each type marked
	/// EverwoodInstallerAttribute and reports failures per type. Exceptions from the two service
	/// calls are not caught here and reach InstallAssemblies.
	/// </summary>
	public
	static void InstallAssembly(Assembly aAssembly, string aValue) {
	  IdeServices.GlobalIdeServices.ShowStartupMessage(Strings.Instance.EverwoodInstallingFor(aValue));
	  ( IdeServices.GlobalIdeServices as IPaletteServices).InstallAssemblyIntoPalette(aAssembly, aValue);

	  foreach (Type aType in aAssembly.GetExportedTypes()) {
		object[] aAttrs = aType.GetCustomAttributes(true);
		foreach (System.Attribute aAttr in aAttrs) {
		  if (aAttr.GetType() == typeof( EverwoodInstallerAttribute)) {
			try {
			  aType.InvokeMember("Install", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, null, null);
			} catch (Exception e) {
			  MessageBox.Show(String.Format("There was a problem installing Everwood component assembly '{0}':\n\n({1}) {2}\n\n{3}",
				aType.Name, (e.InnerException ?? e).GetType().FullName, (e.InnerException ?? e).Message, (e.InnerException ?? e).StackTrace
				), "Everwood Addin Manager");
			}
		  }
		}
	  }
	}

	/// <summary>
	/// Reads the shared key first, then the keys named after the IDE and its extended name. A key
	/// that does not exist is skipped.
	/// </summary>
	public
	static void LoadAssemblies() {
	  LoadAssemblies(@"Software\BranoMex\Everwood\Assemblies\Load");
	  LoadAssemblies(@"Software\BranoMex\Everwood\Assemblies\Load\" + IdeServices.GlobalIdeServices.IdeName);
	  LoadAssemblies(@"Software\BranoMex\Everwood\Assemblies\Load\" + IdeServices.GlobalIdeServices.IdeNameEx);
	}

	public
	static void LoadAssemblies(string aKey) {
	  RegistryKey aReg = Registry.CurrentUser.OpenSubKey(aKey);
	  if (aReg != null) {
		// Each value name is the full path of an assembly; the value data is not read. Names that
		// are not existing files are skipped silently.
		string[] aNames = aReg.GetValueNames();
		for (int i = 0; i < aNames.Length; i++) {
		  if (File.Exists(aNames[i])) {
			try {
			  // The file's folder is added to probing before LoadFrom, so dependencies beside it
			  // can be resolved.
			  AppDomain.CurrentDomain.AppendPrivatePath(Path.GetDirectoryName(aNames[i]));
			  Assembly aAssembly = Assembly.LoadFrom(aNames[i]);
			  InitializeAssembly(aAssembly);
			} catch (Exception e) {
			  MessageBox.Show(String.Format("There was a problem loading Everwood addin assembly '{0}':\n\n({1}) {2}\n\n{3}",
				Path.GetFileName(aNames[i]), e.GetType().FullName, e.Message, e.StackTrace.ToString()
				), "Everwood Addin Manager");
			}
		  }
		}
	  }
	}

	#region InstallerAssemblies

	#region Timer
	/// <summary>
	/// Holds the pending retry timer. Each tick disposes and clears it so it fires only once, and a
	/// new failure in InstallAssemblies creates a fresh one.
	/// </summary>
	private
	static Timer		fTimer;

	private
	static void RetryInstallAssemblies(object aSender, EventArgs ea) {
	  try {
		fTimer.Dispose();
		fTimer = null;
		// Example: the first tick sets the count to 1 and retries; the sixth tick sets it to 6 and
		// returns, so no more timers are made.
		fRetryCount++;
		if(fRetryCount > 5) return;
		InstallAssemblies();
	  }
	  catch(Exception E) {
		MessageBox.Show(Strings.Instance.ErrorInstallingComponentAssemblies(E.Message), "Everwood Addin Manager");
	  }
	}
	#endregion Timer

	/// <summary>
	/// Installs from the shared key, then from the IDE-specific keys, and stops at the first
	/// exception. Values already installed have been deleted, so a retry only meets what is left.
	/// </summary>
	public
	static void InstallAssemblies() {
	  try {
		InstallAssemblies(@"Software\BranoMex\Everwood\Assemblies\Install");
		InstallAssemblies(@"Software\BranoMex\Everwood\Assemblies\Install\" + IdeServices.GlobalIdeServices.IdeName);
		InstallAssemblies(@"Software\BranoMex\Everwood\Assemblies\Install\" + IdeServices.GlobalIdeServices.IdeNameEx);
	  }
	  catch {
		// The failure is swallowed and a retry is scheduled. A Windows Forms timer ticks on the UI
		// thread after about 10 seconds.
		fTimer = new Timer();
		fTimer.Tick += new EventHandler(RetryInstallAssemblies); 
		fTimer.Interval = 10000; // Let this idle since timer isn't accurate.
		fTimer.Enabled = true;
	  }
	}

	public
	static void InstallAssemblies(string aKey) {
	  // Opened writable because each value is deleted once its assembly is installed.
	  RegistryKey aReg = Registry.CurrentUser.OpenSubKey(aKey, true);
	  if (aReg != null) {
		string[] aNames = aReg.GetValueNames();
		// The status form appears only when the key has at least one value, and the finally block
		// hides it even if an install throws.
		if (aNames.Length > 0) {
		  Status.StatusForm aStatus = new Status.StatusForm();
		  try {
			aStatus.ShowMe(null, Strings.Instance.InstallingNewComponentsInto(IdeServices.GlobalIdeServices.IdeNameEx));
			for (int i = 0; i < aNames.Length; i++) {
			  if (File.Exists(aNames[i])) {
				AppDomain.CurrentDomain.AppendPrivatePath(Path.GetDirectoryName(aNames[i]));
				Assembly aAssembly = Assembly.LoadFrom(aNames[i]);
				// The value's data is passed on as the palette tab name.
				InstallAssembly(aAssembly, aReg.GetValue(aNames[i]).ToString());
				// Deleting only after a successful install means a file that fails to load keeps
				// its value and is tried again by a retry. A missing file is skipped and its value
				// is kept.
				aReg.DeleteValue(aNames[i]);
			  }
			}
		  }
		  finally {
			aStatus.HideMe();
		  }
		}
	  }
	}

	#endregion InstallerAssemblies

}
#endregion AddinManager

#region EverwoodAddinAttribute
/// <summary>
/// Marker for add-in types: a marked exported type needs a public static parameterless Register
/// method, which is called when its assembly is loaded.
/// </summary>
public class EverwoodAddinAttribute : Attribute {
}
#endregion EverwoodAddinAttribute

#region EverwoodInstallerAttribute
/// <summary>
/// Marker for installer types: a marked exported type needs a public static parameterless Install
/// method, which is called while its assembly is installed.
/// </summary>
public class EverwoodInstallerAttribute : Attribute {
}
#endregion EverwoodInstallerAttribute

#region VersionInfo
public class VersionInfo {

	public
	static string EverwoodVersion {
		get {
			AssemblyName aAssemblyName = typeof(IdeServices).Assembly.GetName();
			return aAssemblyName.Version.Major + "." + aAssemblyName.Version.Minor + "." + aAssemblyName.Version.Build + "." + aAssemblyName.Version.Revision;
		}
	}

	/// <summary>
	/// These static fields are read from resources once, when VersionInfo is first used.
	/// </summary>
	public
	static string EverwoodName = Strings.Instance.EverwoodName();

	public
	static string EverwoodDescription = Strings.Instance.EverwoodDescription();

}
#endregion VersionInfo

#region Menu
public delegate void MenuEventHandler(object aSender, MenuEventArgs e);

public class MenuEventArgs : EventArgs {
  private
  IMenuItem		fMenuItem;

  public
  MenuEventArgs(IMenuItem aMenuItem) {
	fMenuItem = aMenuItem;
  }

  public
  IMenuItem MenuItem {
	get { return fMenuItem; }
  }

}

public enum MenuPosition {
  InsertAfter,
  InsertBefore,
  InsertAsChild,
  InsertAsLastChild
}

public delegate void MenuClickEvent(object aSender, EventArgs E);

public interface IMenuItem {
  string Name { get; }
  string Text { set; get; }
  bool Checked { set; get; }
  bool Enabled { set; get; }
  bool Visible { set; get; }
  object Data { set; get; }
}

/// <summary>
/// Implementations supply the menu state; Data is a plain slot that callers can set and read on the
/// base object.
/// </summary>
public abstract class MenuItem : IMenuItem {
  private
  object	fData;

  public
  abstract string Name { get; }

  public
  abstract string Text { set; get; }

  public
  abstract bool Checked { set; get; }

  public
  abstract bool Enabled { set; get; }

  public
  abstract bool Visible { set; get; }

  public
  object Data {
	set { fData = value; }
	get { return fData; }
  }

}

public interface IMenuServices {
  IMenuItem AddMenuItem(string aName, string aText, int aGlyph, MenuEventHandler aHandler, IMenuItem aReferenceItem, MenuPosition aMenuPosition);
  IMenuItem AddMenuItem(string aName, string aText, IntPtr aGlyph, MenuEventHandler aHandler, IMenuItem aReferenceItem, MenuPosition aMenuPosition);
  IMenuItem AddSeparator(IMenuItem aReferenceItem, MenuPosition aMenuPosition);
  IMenuItem FindMenuItem(string aName, IMenuItem aParent);
  IMenuItem FindMenuItem(string aName);
  IMenuItem ToolsMenuItem { get; }
  IMenuItem HelpMenuItem { get; }
  IMenuItem EverwoodMenuItem { get; }
}

public abstract class MenuServices : IMenuServices {
  /// <summary>
  /// Maps event keys to menu items for subclasses. Hashtable.Add throws on a duplicate key, and a
  /// missing key gives null.
  /// </summary>
  private
  System.Collections.Hashtable	fMenuItems = new System.Collections.Hashtable();

  public virtual
  IMenuItem FindMenuItem(string aName) {
	return FindMenuItem(aName, null);
  }

  public
  abstract IMenuItem AddMenuItem(string aName, string aText, int aGlyph, MenuEventHandler aHandler, IMenuItem aReferenceItem, MenuPosition aMenuPosition);

  public
  abstract IMenuItem AddMenuItem(string aName, string aText, IntPtr aGlyph, MenuEventHandler aHandler, IMenuItem aReferenceItem, MenuPosition aMenuPosition);

  public
  abstract IMenuItem AddSeparator(IMenuItem aReferenceItem, MenuPosition aMenuPosition);

  public
  abstract IMenuItem FindMenuItem(string aName, IMenuItem aParent);

  public
  abstract IMenuItem ToolsMenuItem { get; }

  public
  abstract IMenuItem HelpMenuItem { get; }

  /// <summary>
  /// Looks for EverwoodTools under the Tools menu. If it is not found, the item is added through
  /// the global menu services as a child of Tools, with glyph 20 and no click handler.
  /// </summary>
  public
  IMenuItem EverwoodMenuItem {
	get {
	  IMenuItem aItem = FindMenuItem("EverwoodTools", this.ToolsMenuItem);
	  if(aItem == null) {
		IMenuServices aServices = IdeServices.GlobalIdeServices.MenuServices;
		aItem = aServices.AddMenuItem("EverwoodTools", "Everwood", 20, null, this.ToolsMenuItem, MenuPosition.InsertAsChild);
	  }
	  return aItem;
	}
  }

  protected
  IMenuItem FindEventMenuItem(Object aKey) {
	return fMenuItems[aKey] as IMenuItem;
  }

  protected
  void AddEventMenuItem(Object aKey, IMenuItem aMenuItem) {
  	fMenuItems.Add(aKey, aMenuItem);
  }
}
#endregion Menu

#region Notifications
public class Notifications {

  public
  static void OnFileOpened(string aFilename) {
  }

  /// <summary>
  /// Passes the opened project's file name on, while OnFileOpened does nothing.
  /// </summary>
  public
  static void OnProjectOpened(string aFilename) {
	SampleInfo.SampleInfo.RunSampleInfo(aFilename);
  }

}
#endregion Notifications


#region Strings
public class Strings {

  private System.Resources.ResourceManager resources;
 
  /// <summary>
  /// Resources are looked up under Strings' full type name in its own assembly.
  /// </summary>
  private Strings() {
	resources = new System.Resources.ResourceManager(typeof(Strings));
  }

  private
  static Strings fInstance = new Strings();

  public static
  Strings	 Instance {
	get { return fInstance; }
  }

  /// <summary>
  /// Each formatting method puts param into the {0} slot of the named resource.
  /// </summary>
  public string InstallingNewComponentsInto(string param) {
	  return String.Format(resources.GetString("InstallingNewComponentsInto"), param);
  }

  public string EverwoodInstallingFor(string param) {
	  return String.Format(resources.GetString("EverwoodInstallingFor"), param);
  }

  public string ErrorInstallingComponentAssemblies(string param) {
	  return String.Format(resources.GetString("ErrorInstallingComponentAssemblies"), param);
  }

  public string EverwoodName() {
	  return resources.GetString("EverwoodName");
  }

  public string EverwoodDescription() {
	  return resources.GetString("EverwoodDescription");
  }

  public string WelcomeTo(string s) {
	  return String.Format(resources.GetString("WelcomeTo"), s);
  }

  public string EverwoodWelcomeNetSample() {
	  return resources.GetString("EverwoodWelcomeNetSample");
  }

  public string EverwoodWelcomeLanguage() {
	  return resources.GetString("EverwoodWelcomeLanguage");
  }

  public string EverwoodWelcomeCategory() {
	  return resources.GetString("EverwoodWelcomeCategory");
  }
}
#endregion Strings

} // BranoMex.Everwood
