using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using System.Windows.Forms;
using BranoMex.Everwood;


namespace Addins
{
    /// <summary>
    /// Helper methods for Everwood components
    /// </summary>
    public static partial class AddinLoader
    {
        /// <summary>
        /// This method needs to be called before you try to access any type inside your Everwood components assembly.
        /// Make sure you call it before you do anything else in your initialisation process.
        /// </summary>
        public static void AddAssemblyFolderToPath()
        {
            // Lets the runtime probe this assembly's folder when resolving assemblies that sit
            // beside it.
            AppDomain.CurrentDomain.AppendPrivatePath(System.IO.Path.GetDirectoryName(typeof(AddinLoader).Assembly.Location));
        }

        /// <summary>
        /// Sets the <c>UseVisualStyleBackColor</c> property on all controls in the control hierarchy of <c>rootControl</c> to <c>true</c>.
        /// </summary>
        /// <param name="rootControl">The object specifying the control hierarchy to scan.</param>
        public static void ApplyVisualStyleToControls(Control rootControl)
        {
            if (rootControl == null)
                return;

            // Reflection lets one code path set the property on both control kinds. The recursion
            // below reaches every nested control.
            if (rootControl is ButtonBase || rootControl is TabPage)
            {
                PropertyInfo p = rootControl.GetType().GetProperty("UseVisualStyleBackColor");

                if (p != null)
                    p.SetValue(rootControl, true, null);
            }

            if (rootControl.Controls != null)
                for (int i = 0; i != rootControl.Controls.Count; i++)
                    ApplyVisualStyleToControls(rootControl.Controls[i]);
        }

        /// <summary>
        /// This method has to be called from your assembles component initializing method. It will check if the given assembly
        /// has the besired Everwood component attribute and calls all the given registering methods.
        /// </summary>
        /// <param name="aAssembly">The assembly for which you want to check for Everwood component attributes</param>
        public static void RegisterAddinTypes(Assembly aAssembly)
        {
            // Only the exact RegisterAddinAttribute type matches. A failing Register is reported
            // in a message box, and the scan continues with the remaining types.
            foreach (Type type in aAssembly.GetExportedTypes())
            {
                foreach (Attribute attribute in type.GetCustomAttributes(true))
                {
                    if (attribute.GetType() == typeof(RegisterAddinAttribute))
                    {
                        try 
                        { 
                            type.InvokeMember("Register", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, null);
                        }
                        catch (Exception x) 
                        {
                            // InvokeMember wraps exceptions thrown by the target in
                            // TargetInvocationException, so the inner one is the useful message.
                            Exception inner = x.InnerException ?? x;
                            MessageBox.Show(String.Format("There was a problem initializing Everwood addin '{0}':\n\n({1}) {2}\n\n{3}", type.Name, inner.GetType().FullName, inner.Message, inner.StackTrace), "Everwood Addin Manager");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method has to be called from your assembles component initializing method. It will check if the given assembly
        /// has the besired Everwood component attribute and calls all the given registering methods.
        /// </summary>
        /// <param name="aAssembly">The assembly for which you want to check for Everwood component attributes</param>
        /// <param name="aTargetName">The name of the tab sheet in which you want to add components from this assembly</param>
        /// <param name="aLogMessageDelegate">Use this delegate to send a log message back to IDE, else pass null</param>
        public static void InstallAssemblyComponents(Assembly aAssembly, string aTargetName, Action<string> aLogMessageDelegate)
        {
            // The palette is filled before any Install hook runs. Exceptions from the IdeServices
            // calls are not caught here; only the Install hooks are guarded.
            if (aLogMessageDelegate != null)
                aLogMessageDelegate(AddinManagement.WelcomeText.InstallingFor(aTargetName));
            IdeServices.Instance.ShowStartupMessage(AddinManagement.WelcomeText.InstallingFor(aTargetName));
            IdeServices.Instance.InstallAssemblyIntoPalette(aAssembly, aTargetName, aLogMessageDelegate);
			
            foreach (Type type in aAssembly.GetExportedTypes())
            {
                foreach (Attribute attribute in type.GetCustomAttributes(true))
                {
                    if (attribute.GetType() == typeof(InstallComponentAttribute))
                    {
                        try 
                        {
							type.InvokeMember("Install", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, null);
                        }
                        catch (Exception x) 
                        {
                            Exception inner = x.InnerException ?? x;
                            MessageBox.Show(String.Format("There was a problem installing Everwood component assembly '{0}':\n\n({1}) {2}\n\n{3}", type.Name, inner.GetType().FullName, inner.Message, inner.StackTrace), "Everwood Addin Manager");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method will globally load all the Everwood components provided by any component provider host based on Everwood.
        /// </summary>
        public static void LoadRegisteredAssemblies()
        {
            // The general key is read first, then the IDE-specific ones. A file listed under
            // several keys has its Register methods called once per key.
            AddinLoader.LoadAssembliesFromKey("Software\\BranoMex\\Everwood\\Assemblies\\Load");
            AddinLoader.LoadAssembliesFromKey("Software\\BranoMex\\Everwood\\Assemblies\\Load\\" + IdeServices.Instance.IdeName);
            AddinLoader.LoadAssembliesFromKey("Software\\BranoMex\\Everwood\\Assemblies\\Load\\" + IdeServices.Instance.IdeNameEx);
        }

        /// <summary>
        /// This method will load all the Everwood components registered in the specified registry key, to load components from all providers on the registry use <see cref="LoadRegisteredAssemblies()"/>
        /// </summary>
        /// <param name="aRegistryKey">The registry key from which the components should be loaded</param>
        public static void LoadAssembliesFromKey(string aRegistryKey)
        {
            // Value names are assembly paths, and the value data is not used. A missing key, or a
            // path that is not an existing file, is skipped without a message.
            RegistryKey localRegistry = Registry.CurrentUser.OpenSubKey(aRegistryKey);

            if (localRegistry != null)
            {
                foreach (string name in localRegistry.GetValueNames())
                {
                    if (System.IO.File.Exists(name))
                    {
                        try
                        {
                            // The folder is added to probing before the load, so dependencies
                            // placed next to the add-in resolve.
                            AppDomain.CurrentDomain.AppendPrivatePath(System.IO.Path.GetDirectoryName(name));
                            Assembly fileAssembly = Assembly.LoadFrom(name);
                            AddinLoader.RegisterAddinTypes(fileAssembly);
                        }
                        catch (Exception x) 
                        { 
                            MessageBox.Show(String.Format("There was a problem loading Everwood addin assembly '{0}':\n\n({1}) {2}\n\n{3}", System.IO.Path.GetFileName(name), x.GetType().FullName, x.Message, x.StackTrace.ToString()), "Everwood Addin Manager"); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared across all retries. The first failure schedules a retry, and at most five retries
        /// follow, ten seconds apart.
        /// </summary>
        private static int fRetryCount = 0;

        private static void RetryInstallAssemblies(Object aSender, EventArgs ea)
        {
            try
            {
                // The timer fires only once per scheduling. A failed retry creates and stores a
                // new timer, so this one must be released first.
                fTimer.Dispose();
                fTimer = null;
                fRetryCount++;

                if(fRetryCount > 5)
                    return;
            
                AddinLoader.InstallPendingAssemblies();
            }
            catch (Exception x)
            {
                MessageBox.Show(AddinManagement.WelcomeText.ErrorInstallingComponentAssemblies(x.Message), "Everwood Addin Manager");
            }
        }

        /// <summary>
        /// A Windows Forms timer, so ticks arrive on the UI thread that created it.
        /// </summary>
        private static Timer fTimer;

        /// <summary>
        /// This method will globally be called to install additional Everwood components provided by one of the component provider hosts
        /// </summary>
        public static void InstallPendingAssemblies()
        {
            // Any failure here, including reading the IDE names, defers the whole install to the
            // timer.
            try
            {
                AddinLoader.LoadInstallAssemblies(new string[]
                {
                    "Software\\BranoMex\\Everwood\\Assemblies\\Install",
                    "Software\\BranoMex\\Everwood\\Assemblies\\Install\\" + IdeServices.Instance.IdeName,
                    "Software\\BranoMex\\Everwood\\Assemblies\\Install\\" + IdeServices.Instance.IdeNameEx
                });
            }
            catch (Exception) // host was missing explenations, so try to do it asynchronously later on
            {
                fTimer = new Timer();
                fTimer.Tick += new EventHandler(RetryInstallAssemblies);
                fTimer.Interval = 10000;
                fTimer.Enabled = true;
            }
        }

        /// <summary>
        /// This private class is used to collect information about which components are registered for the current IDE
        /// </summary>
        private sealed class InstallBatch
        {
            // all filenames found in registry
            public Dictionary<string, List<RegistryKey>> lFileNames;
            // counter for filenames
            public int lCount;

            /// <summary>
            /// Actual procedure of installing the assemblies and callign ther registration methods
            /// </summary>
            /// <param name="aCallback">Callback procedure to call on process</param>
            /// <param name="aMessage">Message callback procedure to call on installation event</param>
            public void InstallBatchEntries(Action<int, int> aCallback, Action<string> aMessage)
            {
                // Counts finished entries. The callback gets 0 to lCount-1 before each install,
                // with lCount as the total of (file, key) pairs.
                int c = 0;

                foreach (string filename in lFileNames.Keys)
                {
                    AppDomain.CurrentDomain.AppendPrivatePath(System.IO.Path.GetDirectoryName(filename));
                    // Loaded once per file. The file is installed once for each key that lists it,
                    // using that key's value as the palette tab name.
                    Assembly fileAssembly = Assembly.LoadFrom(filename);

                    foreach (RegistryKey installKey in lFileNames[filename])
                    {
                        aCallback(c, lCount);
                        AddinLoader.InstallAssemblyComponents(fileAssembly, installKey.GetValue(filename).ToString(), aMessage);
                        // The value is deleted only after the install returns, so an exception
                        // leaves the entry for the next attempt. The key must be opened writable.
                        installKey.DeleteValue(filename);
                        c++;
                    }
                }
            }
        }
    }
}
