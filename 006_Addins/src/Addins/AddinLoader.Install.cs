using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Forms;
using BranoMex.Everwood;

namespace Addins
{
    public static partial class AddinLoader
    {
        /// <summary>
        /// Collects the assemblies listed under the given install keys (value name = assembly path,
        /// value data = palette tab) and installs them while the status form shows. A path that is
        /// not an existing file is skipped and stays listed.
        /// </summary>
        /// <param name="aKeys">The registry keys, under HKEY_CURRENT_USER, to read</param>
        private static void LoadInstallAssemblies(string[] aKeys)
        {
            InstallBatch lBatch = new InstallBatch();
            lBatch.lFileNames = new Dictionary<string, List<RegistryKey>>();

            foreach (string lKeyName in aKeys)
            {
                // Opened writable, because InstallBatchEntries deletes each value once installed.
                RegistryKey lKey = Registry.CurrentUser.OpenSubKey(lKeyName, true);
                if (lKey == null)
                    continue;

                foreach (string lName in lKey.GetValueNames())
                {
                    if (!System.IO.File.Exists(lName))
                        continue;
                    List<RegistryKey> lKeys;
                    if (!lBatch.lFileNames.TryGetValue(lName, out lKeys))
                        lBatch.lFileNames.Add(lName, lKeys = new List<RegistryKey>());
                    lKeys.Add(lKey);
                    lBatch.lCount++;
                }
            }

            if (lBatch.lCount == 0)
                return;

            StatusForm lStatus = new StatusForm();
            try
            {
                lStatus.ShowStatus(null, AddinManagement.WelcomeText.InstallingNewComponentsInto(IdeServices.Instance.IdeNameEx));
                lBatch.InstallBatchEntries((aIndex, aCount) => Application.DoEvents(), null);
            }
            finally
            {
                lStatus.Dismiss();
            }
        }
    }
}
