// Stand-in for the IDE (Visual Studio or RAD Studio) that hosts the Everwood add-ins of 006: it is
// the IDE-specific IdeServices the add-ins call back into (palette, open a folder, startup
// messages, menus). Its palette is a list of component types per tab, its menus a tree of items in
// memory, and "opening" a folder notes it and reports whether it exists.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using BranoMex.Everwood;

namespace IdeHost
{
    public sealed class StandInIde : IdeServices, IIdeServices, IPaletteServices
    {
        private readonly string fName;
        private readonly TextWriter fLog;
        private readonly StandInMenuServices fMenus = new StandInMenuServices();

        public StandInIde(string aName, TextWriter aLog)
        {
            fName = aName;
            fLog = aLog ?? TextWriter.Null;
        }

        /// <summary>Palette tab -> component types installed on it.</summary>
        public Dictionary<string, List<Type>> Palette { get; } = new Dictionary<string, List<Type>>();
        public List<string> OpenedFolders { get; } = new List<string>();
        public List<string> Messages { get; } = new List<string>();
        public StandInMenuServices Menus { get { return fMenus; } }

        public override string IdeName { get { return fName; } }
        public override string IdeNameEx { get { return fName + " " + IdeVersion; } }
        public override int IdeVersion { get { return 1; } }
        public override string ApplicationName { get { return IdeName; } }
        public override string ApplicationVersion { get { return IdeNameEx; } }
        public override int LicenseEdition { get { return 0; } }

        // The stand-in is a .NET IDE with C#.
        public override bool IdeSupportsDotNet { get { return true; } }
        public override bool IdeSupportsVisualCSharp { get { return true; } }
        public override bool HasWelcomeScreen { get { return true; } }
        public override bool HasActivationPrompt { get { return true; } }

        public override bool OpenProjectOrSolutionFromFolder(string aFolderName)
        {
            OpenedFolders.Add(aFolderName);
            fLog.WriteLine("Open folder: " + aFolderName);
            return Directory.Exists(aFolderName);
        }

        public override bool TryOpenFolder(string aFolderName)
        {
            return OpenProjectOrSolutionFromFolder(aFolderName);
        }

        /// <summary>
        /// Puts the assembly's public, creatable components on the tab.
        /// </summary>
        public override void InstallAssemblyIntoPalette(Assembly aAssembly, string aTabName, Action<string> aMessage)
        {
            List<Type> lTab;
            if (!Palette.TryGetValue(aTabName, out lTab))
                Palette.Add(aTabName, lTab = new List<Type>());
            foreach (var lType in aAssembly.GetExportedTypes().Where(t => typeof(IComponent).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
            {
                lTab.Add(lType);
                aMessage?.Invoke(lType.Name + " -> " + aTabName);
            }
            fLog.WriteLine("Palette tab '" + aTabName + "': " + lTab.Count + " component(s) from " + aAssembly.GetName().Name);
        }

        public override void AddAssemblyTab(Assembly aAssembly, string aTabName)
        {
            InstallAssemblyIntoPalette(aAssembly, aTabName, null);
        }

        public void InstallAssemblyIntoPalette(Assembly aAssembly, string aTabName)
        {
            InstallAssemblyIntoPalette(aAssembly, aTabName, null);
        }

        public override void ShowStartupMessage(string aMessage)
        {
            Messages.Add(aMessage);
            fLog.WriteLine(aMessage);
        }

        public override void ShowMessage(string aMessage)
        {
            ShowStartupMessage(aMessage);
        }

        // IIdeServices, as the classic add-ins see the IDE.
        public IMenuServices MenuServices { get { return fMenus; } }
        public string Language { get { return "C#"; } }
        public bool SupportsDelphiWin32 { get { return false; } }
        public bool SupportsDotNet { get { return true; } }
        public bool SupportsChrome { get { return false; } }
        public bool ChromeInstalled { get { return false; } }

        public void Initialize()
        {
            InitializeIdeServices();
        }

        public bool OpenSolutionFromFolder(string aFolderName)
        {
            return OpenProjectOrSolutionFromFolder(aFolderName);
        }
    }

    /// <summary>
    /// The IDE's menus: Tools and Help at the top, items added under them by the add-ins.
    /// </summary>
    public sealed class StandInMenuServices : MenuServices
    {
        private readonly StandInMenuItem fTools = new StandInMenuItem("Tools", "&Tools", null, null);
        private readonly StandInMenuItem fHelp = new StandInMenuItem("Help", "&Help", null, null);

        public override IMenuItem ToolsMenuItem { get { return fTools; } }
        public override IMenuItem HelpMenuItem { get { return fHelp; } }

        public override IMenuItem AddMenuItem(string aName, string aText, int aGlyph, MenuEventHandler aHandler, IMenuItem aReferenceItem, MenuPosition aMenuPosition)
        {
            var lItem = new StandInMenuItem(aName, aText, aHandler, null);
            Insert(lItem, (StandInMenuItem)aReferenceItem, aMenuPosition);
            return lItem;
        }

        public override IMenuItem AddMenuItem(string aName, string aText, IntPtr aGlyph, MenuEventHandler aHandler, IMenuItem aReferenceItem, MenuPosition aMenuPosition)
        {
            return AddMenuItem(aName, aText, 0, aHandler, aReferenceItem, aMenuPosition);
        }

        public override IMenuItem AddSeparator(IMenuItem aReferenceItem, MenuPosition aMenuPosition)
        {
            return AddMenuItem("-", "-", 0, null, aReferenceItem, aMenuPosition);
        }

        public override IMenuItem FindMenuItem(string aName, IMenuItem aParent)
        {
            var lParents = aParent != null ? new[] { (StandInMenuItem)aParent } : new[] { fTools, fHelp };
            foreach (var lParent in lParents)
            {
                if (lParent.Name == aName)
                    return lParent;
                foreach (var lChild in lParent.Items)
                {
                    var lFound = FindMenuItem(aName, lChild);
                    if (lFound != null)
                        return lFound;
                }
            }
            return null;
        }

        private static void Insert(StandInMenuItem aItem, StandInMenuItem aReference, MenuPosition aPosition)
        {
            switch (aPosition)
            {
                case MenuPosition.InsertAsChild:
                    aItem.Parent = aReference;
                    aReference.Items.Insert(0, aItem);
                    break;
                case MenuPosition.InsertAsLastChild:
                    aItem.Parent = aReference;
                    aReference.Items.Add(aItem);
                    break;
                default:
                    aItem.Parent = aReference.Parent;
                    var lIndex = aReference.Parent.Items.IndexOf(aReference);
                    aReference.Parent.Items.Insert(aPosition == MenuPosition.InsertAfter ? lIndex + 1 : lIndex, aItem);
                    break;
            }
        }

        /// <summary>
        /// Prints the tree, two spaces per level.
        /// </summary>
        public void Print(TextWriter aOut)
        {
            fTools.Print(aOut, 0);
            fHelp.Print(aOut, 0);
        }
    }

    public sealed class StandInMenuItem : BranoMex.Everwood.MenuItem
    {
        private readonly string fName;
        private readonly MenuEventHandler fHandler;

        public StandInMenuItem(string aName, string aText, MenuEventHandler aHandler, StandInMenuItem aParent)
        {
            fName = aName;
            Text = aText;
            fHandler = aHandler;
            Parent = aParent;
            Enabled = true;
            Visible = true;
        }

        public StandInMenuItem Parent { get; set; }
        public List<StandInMenuItem> Items { get; } = new List<StandInMenuItem>();

        public override string Name { get { return fName; } }
        public override string Text { get; set; }
        public override bool Checked { get; set; }
        public override bool Enabled { get; set; }
        public override bool Visible { get; set; }

        /// <summary>
        /// What the IDE does when the user picks the item.
        /// </summary>
        public void Click()
        {
            fHandler?.Invoke(this, new MenuEventArgs(this));
        }

        public void Print(TextWriter aOut, int aLevel)
        {
            aOut.WriteLine(new string(' ', aLevel * 2) + Text.Replace("&", ""));
            foreach (var lChild in Items)
                lChild.Print(aOut, aLevel + 1);
        }
    }
}
