/*
 * Installs or removes a Windows service for the running entry assembly through ServiceInstaller.
 * After installing, it edits the service's registry key to record the delayed-start choice.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Configuration.Install;

namespace BranoMex.SDK.Server
{
  internal static class ManagedServiceInstaller
  {
    public static void Install(String serviceName, string displayName, string description, ServiceAccount account, ServiceStartMode startMode, Boolean delayedStartup)
    {
      // ServiceInstaller reads the executable path from this assemblypath context parameter, taken
      // from the entry assembly's location.
      String assemblyPath = String.Format("/assemblypath={0}", Assembly.GetEntryAssembly().Location);
      using (ServiceInstaller installer = new ServiceInstaller())
      {
        installer.Context = new InstallContext(String.Empty, new String[] { assemblyPath });
        installer.ServiceName = serviceName;
        installer.DisplayName = displayName;
        installer.Description = description;
        installer.StartType = startMode;
        // The parent ServiceProcessInstaller supplies the account the service runs under.
        installer.Parent = new ServiceProcessInstaller() { Account = account };

        var state = new System.Collections.Specialized.ListDictionary();
        installer.Install(state);

        // If the service key cannot be found, the delayed-start value is skipped and the install
        // still stands.
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(String.Format("SYSTEM\\CurrentControlSet\\Services\\{0}", serviceName), true))
        {
          if (key != null)
          {
            try
            {
              // ImagePath is read and written back unchanged, and DelayedAutostart is then stored
              // as a DWORD of 1 or 0. Any exception here is swallowed.
              Object imagePath = key.GetValue("ImagePath");
              key.SetValue("ImagePath", imagePath);
              key.SetValue("DelayedAutostart", delayedStartup ? 1 : 0, RegistryValueKind.DWord);                
            }
            catch (Exception)
            { }
          }
        }
      }
    }

    public static void Uninstall(String serviceName)
    {
      using (ServiceInstaller installer = new ServiceInstaller())
      {
        // Uninstall gets an empty context and no saved state, so only the service name identifies
        // it.
        installer.Context = new InstallContext();
        installer.ServiceName = serviceName;
        installer.Uninstall(null);
      }
    }
  }
}
