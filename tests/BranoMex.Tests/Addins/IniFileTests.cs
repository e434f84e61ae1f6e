using System.Collections.Generic;
using System.IO;
using Addins;
using Xunit;

namespace BranoMex.Tests.Addins
{
    public class IniFileTests
    {
        [Fact]
        public void ReadsChangesAndWritesAnIniFile()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The input mixes CRLF and LF line breaks. It also has a comment, a key before any
                // section (which is ignored), a padded section name, a value that contains '=' and
                // a key with no '='.
                File.WriteAllText(path, "; comment\r\nignored=1\r\n[ Paths ]\r\nRoot = C:\\a=b\r\nFlag\r\n[Other]\nx=1\n");
                var ini = new IniFile(path);

                // Only the first '=' splits the key from the value, and the spaces around both are
                // trimmed.
                Assert.Equal("C:\\a=b", ini.ReadValue("Paths", "Root", null));
                Assert.True(ini.ValueExists("Paths", "Flag"));
                // A key written without '=' exists and reads as empty, not as the default.
                Assert.Equal("", ini.ReadValue("Paths", "Flag", "default"));
                Assert.Equal("default", ini.ReadValue("Paths", "Missing", "default"));
                Assert.False(ini.SectionExists("ignored"));

                ini.WriteValue("Paths", "Root", "D:\\b");
                ini.WriteValue("New", "Key", "Value");
                ini.RemoveSection("Other");
                ini.Save();

                var reread = new IniFile(path);
                var sections = new List<string>();
                reread.GetSectionNames(sections);
                // The removed section is gone, and the new section follows the existing ones in
                // file order.
                Assert.Equal(new[] { "Paths", "New" }, sections);
                Assert.Equal("D:\\b", reread.ReadValue("Paths", "Root", null));
                Assert.Equal("Value", reread.ReadValue("New", "Key", null));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
