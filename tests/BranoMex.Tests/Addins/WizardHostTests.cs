using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BranoMex.Tests.Addins
{
    /// <summary>
    /// A project wizard as a product ships one: the wizard host finds it by name and template id and
    /// calls it by reflection.
    /// </summary>
    public class DemoTemplateWizard
    {
        public static string TemplateFolder;
        public static readonly List<string> Pages = new List<string>();
        public static object[] Processed;

        public static bool IsTemplateKnown(string templateId) { return templateId == "Everwood.Tests.Demo"; }
        public void PrepareWizardInfo(string templateId) { }
        /// <summary>
        /// A null page asks for the first page; any other page is answered with "Options", and the
        /// host stops at LastPage.
        /// </summary>
        public string NextWizardPageName(string current, IDictionary<string, string> keys) { return current == null ? "Name" : "Options"; }
        public string FirstPage { get { return "Name"; } }
        public string LastPage { get { return "Options"; } }
        public IDictionary<string, Type> WizardPages { get { return new Dictionary<string, Type> { { "Name", typeof(Panel) }, { "Options", typeof(CheckBox) } }; } }
        public void InitializeWizardPage(object page, IDictionary<string, string> keys) { Pages.Add(page.GetType().Name); }
        public string GetProjectTemplateFolder(string projectName) { return TemplateFolder; }
        /// <summary>
        /// This adds a define that the template's conditions test.
        /// </summary>
        public void PrepareProjectDefines(IList<string> defines) { defines.Add("$Console"); }
        public bool ProcessProjectFiles(string projectName, object[] files) { Processed = files; return true; }
    }

    [Collection("Everwood IDE")]
    public class WizardHostTests
    {
        [Fact]
        public void TheWizardHostRunsAProjectWizardThatWritesAProjectFromItsTemplate()
        {
            string template = IdeFixture.NewFolder(), output = IdeFixture.NewFolder();
            File.WriteAllText(Path.Combine(template, "Program.cs"),
                "namespace $safeprojectname$\n{\n{##IF $Console && !$Gui##}\n    class Cli { } // $EverwoodTests\n{##ELSE##}\n    class Window { }\n{##ENDIF##}\n}\n");
            // A file-name prefix is a condition: this file is dropped because $Gui is undefined,
            // and "!$Gui." keeps the readme with the prefix removed.
            File.WriteAllText(Path.Combine(template, "$Gui.Form.cs"), "form");
            File.WriteAllText(Path.Combine(template, "!$Gui.Readme.txt"), "$projectname$ {##IF $EverwoodTests##}for the test IDE{##ENDIF##}");
            // The "$$BIN." prefix copies the file byte for byte and is stripped from its name.
            File.WriteAllBytes(Path.Combine(template, "$$BIN.logo.bin"), new byte[] { 0x24, 0x24, 0x00, 0xFF });
            // $SolutionName$ in a folder name becomes the project name.
            Directory.CreateDirectory(Path.Combine(template, "$SolutionName$_Tests"));
            File.WriteAllText(Path.Combine(template, "$SolutionName$_Tests", "Test.cs"), "// $safeprojectname$ tests\r\n");
            DemoTemplateWizard.TemplateFolder = template;

            var files = IdeHost.Program.RunWizard(IdeFixture.Ide, "Everwood.Tests.Demo", template, "Demo", output);

            Assert.Equal(new[] { "Panel", "CheckBox" }, DemoTemplateWizard.Pages);
            Assert.Equal("namespace Demo\n{\n    class Cli { } // $EverwoodTests\n}\n", File.ReadAllText(Path.Combine(output, "Program.cs")));
            Assert.False(File.Exists(Path.Combine(output, "Form.cs")));
            Assert.Equal("Demo for the test IDE", File.ReadAllText(Path.Combine(output, "Readme.txt")));
            Assert.Equal(new byte[] { 0x24, 0x24, 0x00, 0xFF }, File.ReadAllBytes(Path.Combine(output, "logo.bin")));
            // The CRLF line break in a nested file is kept.
            Assert.Equal("// Demo tests\r\n", File.ReadAllText(Path.Combine(output, "Demo_Tests", "Test.cs")));
            // The files passed to ProcessProjectFiles are the same list that RunWizard returns.
            Assert.Equal(files.Cast<object>(), DemoTemplateWizard.Processed);
            // An unknown template id gives null, and no wizard runs.
            Assert.Null(IdeHost.Program.RunWizard(IdeFixture.Ide, "Everwood.Tests.Unknown", template, "Demo", output));
        }
    }
}
