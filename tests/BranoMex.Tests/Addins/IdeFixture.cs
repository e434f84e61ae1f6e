using System;
using System.IO;
using BranoMex.Everwood;
using IdeHost;
using Microsoft.Win32;
using Xunit;

namespace BranoMex.Tests.Addins
{
    /// <summary>
    /// The IDE services are one per process: every test that needs the stand-in IDE shares this one
    /// and runs in the "Everwood IDE" collection, one after the other.
    /// </summary>
    public static class IdeFixture
    {
        public const string IdeName = "EverwoodTests";
        static StandInIde fIde;

        public static StandInIde Ide
        {
            get
            {
                lock (typeof(IdeFixture))
                {
                    if (fIde == null)
                    {
                        foreach (var key in new[] { @"Assemblies\Load\", @"Assemblies\Install\", @"Welcome\Show\", @"Samples\" })
                        {
                            ClearValues(@"Software\BranoMex\Everwood\" + key + IdeName);
                            ClearValues(@"Software\BranoMex\Everwood\" + key + IdeName + " 1");
                        }
                        fIde = new StandInIde(IdeName, TextWriter.Null);
                        IdeServices.GlobalIdeServices = fIde;
                    }
                    return fIde;
                }
            }
        }

        /// <summary>
        /// Values are taken out rather than keys deleted: Mono's registry can fail on a key that is
        /// deleted and made again in one process.
        /// </summary>
        public static void ClearValues(string keyName)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(keyName, true))
                if (key != null)
                    foreach (var name in key.GetValueNames())
                        key.DeleteValue(name);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "everwood-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    [CollectionDefinition("Everwood IDE", DisableParallelization = true)]
    public class EverwoodIdeCollection
    {
    }
}
