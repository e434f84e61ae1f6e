using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace BranoMex.Tests.Addins
{
    /// <summary>
    /// The "Everwood IDE" collection keeps these tests from running in parallel with the others
    /// that share the IDE fixture, its registry keys and the add-ins' static counters.
    /// </summary>
    [Collection("Everwood IDE")]
    public class AddinLoaderTests
    {
        const string Keys = @"Software\BranoMex\Everwood\Assemblies\";

        /// <summary>
        /// The value name is this test assembly's path and its data is the palette tab. An empty
        /// tab is used for assemblies that are only loaded.
        /// </summary>
        static void List(string aKind, string aTab)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Keys + aKind + @"\" + IdeFixture.IdeName))
                key.SetValue(typeof(TestAddins).Assembly.Location, aTab);
        }

        static string[] Listed(string aKind)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(Keys + aKind + @"\" + IdeFixture.IdeName))
                return key.GetValueNames();
        }

        [Fact]
        public void TheIdeLoadsRegistersAndInstallsTheListedAddinsWhileTheStatusFormShows()
        {
            var ide = IdeFixture.Ide;
            string page = Path.Combine(IdeFixture.NewFolder(), "Demo.sample.html");
            File.WriteAllText(page, "<html><body><h1>Demo</h1><p>How the demo works.</p></body></html>");
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\BranoMex\Everwood\Samples\" + ide.IdeNameEx))
                key.SetValue("Demo sample", page);
            List("Load", "");
            List("Install", "Tests");

            IdeHost.Program.StartAddins(ide);

            // Each counter must be exactly 1, so StartAddins may run each generation's
            // registration only once in this process.
            Assert.Equal(1, RegisteredAddin.Registered);
            Assert.Equal(1, ManagedAddin.Registered);
            Assert.Equal(1, ClassicAddin.Registered);
            Assert.Equal(1, InstalledComponents.Installed);
            Assert.True(InstalledComponents.StatusShown);
            Assert.Contains(typeof(PaletteComponent), ide.Palette["Tests"]);
            // An installed assembly is taken off the Install list, so it is not installed again on
            // the next start.
            Assert.Empty(Listed("Install"));

            // The classic SampleInfo add-in of the product put the samples under Help.
            var item = (IdeHost.StandInMenuItem)ide.Menus.FindMenuItem("EverwoodHelpSamples0", null);
            Assert.Equal("Demo sample", item.Text);
            item.Click();
            var viewer = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Single(f => f is BranoMex.Everwood.SampleInfo.SampleInfoForm);
            Assert.Equal("Demo - Everwood Viewer", viewer.Text);
            Assert.Contains("How the demo works.", viewer.Controls.OfType<AxSHDocVw.AxWebBrowser>().Single().Text);
            viewer.Close();

            // The other two generations' installers, each with its own status form.
            List("Install", "Tests 2");
            AddinManagement.AddinManager.InstallPendingComponents();
            Assert.Equal(1, ManagedComponents.Installed);
            Assert.True(ManagedComponents.StatusShown);
            Assert.Empty(Listed("Install"));

            List("Install", "Tests 3");
            BranoMex.Everwood.AddinManager.InstallAssemblies();
            Assert.Equal(1, ClassicComponents.Installed);
            Assert.True(ClassicComponents.StatusShown);
            Assert.Contains(typeof(PaletteComponent), ide.Palette["Tests 3"]);
            Assert.Empty(Listed("Install"));
        }
    }
}
