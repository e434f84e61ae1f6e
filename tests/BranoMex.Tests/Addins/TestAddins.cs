using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Addins;
using AddinManagement;
using BranoMex.Everwood;

namespace BranoMex.Tests.Addins
{
    // Add-ins of each generation, as an add-in assembly carries them; the loaders find this test
    // assembly through the registry. Each notes whether it ran and whether a status form showed.

    [RegisterAddin]
    public class RegisteredAddin
    {
        /// <summary>
        /// These counters are static, so they count across every test in the process.
        /// </summary>
        public static int Registered;
        public static void Register() { Registered++; }
    }

    [InstallComponent]
    public class InstalledComponents
    {
        public static int Installed;
        public static bool StatusShown;
        public static void Install() { Installed++; StatusShown = TestAddins.StatusFormShows(); }
    }

    [Addin]
    public class ManagedAddin
    {
        public static int Registered;
        public static void Register() { Registered++; }
    }

    [Install]
    public class ManagedComponents
    {
        public static int Installed;
        public static bool StatusShown;
        public static void Install() { Installed++; StatusShown = TestAddins.StatusFormShows(); }
    }

    [EverwoodAddin]
    public class ClassicAddin
    {
        public static int Registered;
        public static void Register() { Registered++; }
    }

    [EverwoodInstaller]
    public class ClassicComponents
    {
        public static int Installed;
        public static bool StatusShown;
        public static void Install() { Installed++; StatusShown = TestAddins.StatusFormShows(); }
    }

    /// <summary>
    /// This is a Component so the installers can place it on a palette tab.
    /// </summary>
    public class PaletteComponent : Component
    {
    }

    static class TestAddins
    {
        /// <summary>
        /// Forms are matched by simple type name so that any generation's StatusForm counts, and
        /// only a visible one.
        /// </summary>
        public static bool StatusFormShows()
        {
            return Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.GetType().Name == "StatusForm");
        }
    }
}
