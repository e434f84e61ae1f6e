// Stand-in for the IDE that hosts the Everwood add-ins (006); the real hosts are Visual Studio and
// RAD Studio. It does the IDE's part and nothing more:
// - lists the add-in assemblies of a folder under the IDE's registry keys (what an add-in's
//   installer does), then starts the add-ins through the product's own loaders: IdeServices.
//   InitializeAddinManager ([RegisterAddin], installs [InstallComponent] while the status form
//   shows), the classic AddinManager ([EverwoodAddin], e.g. SampleInfo) and AddinManagement.
//   AddinManager ([Addin]); then prints the palette and the menus;
// - --welcome: shows the welcome form (IdeServices.ShowWelcomeForm) and opens the sample picked;
// - --wizard TEMPLATEID PROJECTNAME OUTPUTFOLDER: runs the project wizard that knows the template
//   (found in the add-in folder) through WizardConstants.CreateWizard and writes the project it makes;
// - --licence PRODUCT: starts the licence server stand-in (LicenseServer.cs), points the licence
//   settings at it and asks IdeServices.DownloadAndConfirmLicense for the product.
// Usage: mono IdeHost.exe [add-in folder] [--welcome] [--wizard ID NAME OUT] [--licence PRODUCT]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinManagement;
using BranoMex.Everwood;
using Microsoft.Win32;

namespace IdeHost
{
    public static class Program
    {
        public const string Name = "StandInIde";

        [STAThread]
        public static int Main(string[] args)
        {
            var lArgs = new List<string>(args);
            var lIde = new StandInIde(Name, Console.Out);
            IdeServices.GlobalIdeServices = lIde;

            string lFolder = lArgs.Count > 0 && !lArgs[0].StartsWith("--") ? lArgs[0] : null;
            if (lFolder != null)
                ListAddins(lIde, lFolder, "Everwood");
            StartAddins(lIde);

            Console.WriteLine("Palette:");
            foreach (var lTab in lIde.Palette)
                Console.WriteLine("  " + lTab.Key + ": " + string.Join(", ", lTab.Value.Select(t => t.Name)));
            Console.WriteLine("Menus:");
            lIde.Menus.Print(Console.Out);

            if (lArgs.Contains("--welcome"))
                lIde.ShowWelcomeForm(true);

            int lWizard = lArgs.IndexOf("--wizard");
            if (lWizard >= 0)
            {
                var lFiles = RunWizard(lIde, lArgs[lWizard + 1], lFolder ?? ".", lArgs[lWizard + 2], lArgs[lWizard + 3]);
                if (lFiles == null)
                    return 1;
                foreach (var lFile in lFiles)
                    Console.WriteLine("Written: " + lFile);
            }

            int lLicence = lArgs.IndexOf("--licence");
            if (lLicence >= 0)
            {
                using (var lServer = new LicenseServer(18086))
                {
                    using (var lKey = Registry.CurrentUser.CreateSubKey(@"Software\BranoMex\Everwood\License"))
                        lKey.SetValue("Server", lServer.Url);
                    string lUid;
                    var lStatus = IdeServices.DownloadAndConfirmLicense(DateTime.Today.ToString("yyyy-MM-dd"), lArgs[lLicence + 1], 1, 1, 0, Guid.NewGuid(), false, out lUid);
                    Console.WriteLine("Licence of " + lArgs[lLicence + 1] + ": status " + lStatus + ", user " + (lUid ?? "(no licence found)") + "; the server refused " + lServer.Refused + " request(s)");
                }
            }
            return 0;
        }

        /// <summary>
        /// What an add-in's installer does: each assembly of the folder is listed to load and to
        /// install on the palette tab.
        /// </summary>
        public static void ListAddins(StandInIde aIde, string aFolder, string aTab)
        {
            using (var lLoad = Registry.CurrentUser.CreateSubKey(@"Software\BranoMex\Everwood\Assemblies\Load\" + aIde.IdeName))
            using (var lInstall = Registry.CurrentUser.CreateSubKey(@"Software\BranoMex\Everwood\Assemblies\Install\" + aIde.IdeName))
                foreach (var lFile in Directory.GetFiles(Path.GetFullPath(aFolder), "*.dll"))
                {
                    lLoad.SetValue(lFile, "");
                    lInstall.SetValue(lFile, aTab);
                }
        }

        /// <summary>
        /// The IDE starting its add-ins, through each generation's loader.
        /// </summary>
        public static void StartAddins(StandInIde aIde)
        {
            aIde.Initialize();
            aIde.InitializeAddinManager();
            BranoMex.Everwood.AddinManager.Initialize();
            BranoMex.Everwood.AddinManager.InitializeAssembly(typeof(IdeServices).Assembly);
            BranoMex.Everwood.AddinManager.LoadAssemblies();
            AddinManagement.AddinManager.LoadRegisteredAddins();
        }

        /// <summary>
        /// The IDE's part of a project wizard: walks its pages to the last, lets it make the
        /// project's items from its template, writes them under the output folder and hands the
        /// written files back to it. Returns the files, or null when no wizard knows the template.
        /// </summary>
        public static List<string> RunWizard(StandInIde aIde, string aTemplateId, string aWizardFolder, string aProjectName, string aOutputFolder)
        {
            var lKeys = new Dictionary<string, string>
            {
                { WizardConstants.TemplateIdKey, aTemplateId },
                { WizardConstants.IdeCodeKey, aIde.IdeName },
                { WizardConstants.IdeNameKey, aIde.IdeNameEx },
                { WizardConstants.IdeVersionKey, "V" + aIde.IdeVersion },
            };
            var lWizard = WizardConstants.CreateWizard(lKeys);
            if (!lWizard.ValidateNames(new[] { aWizardFolder }))
            {
                Console.WriteLine("No wizard knows the template " + aTemplateId);
                return null;
            }
            for (int i = 0; i < 32; i++)
            {
                Console.WriteLine("Wizard page: " + lWizard.ResolveState(true));
                if (lWizard.IsVisible)
                    break;
            }
            lWizard.Reset();

            var lItems = new List<IProductInfo>();
            var lSubstitutions = new Dictionary<string, string>
            {
                { "$projectname$", aProjectName },
                { "$safeprojectname$", aProjectName },
                { "$SolutionName$", aProjectName },
            };
            if (!lWizard.TryApply(aProjectName, lItems, lSubstitutions))
                return null;

            var lFiles = new List<string>();
            foreach (var lItem in lItems)
            {
                var lPath = Path.Combine(Path.Combine(aOutputFolder, lItem.Name), lItem.Summary);
                if (lItem is IProductIconInfo)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(lPath));
                    File.WriteAllBytes(lPath, ((IProductIconInfo)lItem).Category);
                    lFiles.Add(lPath);
                }
                else
                    Directory.CreateDirectory(lPath);
            }
            lWizard.Execute(aProjectName, lFiles.Cast<object>().ToArray());
            foreach (var lError in lWizard.ListItems())
                Console.WriteLine("Wizard: " + lError);
            return lFiles;
        }
    }
}
