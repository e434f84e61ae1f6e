/*
 * Provides the shared IDE-host base class, which subclasses complete with their name, version,
 * edition and folder and tab handling. This part runs add-in startup, the welcome screen and
 * licence checks. InitializeAssemblies registers add-ins from this base's assembly and from the
 * concrete subclass's assembly, then loads them and installs pending components. ShowWelcome
 * clears the pending folder, lets the welcome form set it through PendingFolder, and opens any
 * folder left there. The three static licence methods share one lazily created LicenseManager
 * under a lock on the IdeServices type, and each maps the licence it gets back to a user id.
 */
namespace BranoMex.Everwood;

using System;
using System.Reflection;

public abstract partial class IdeServices {
    bool splashOnly;
    /// <summary>
    /// Created on first use by any of the three licence methods and then kept for the process. Each
    /// method checks for it and creates it inside the same type lock, so only one instance is
    /// built.
    /// </summary>
    static AddinManagement.LicenseManager activation = null;

    public void SetSplashOnly() => splashOnly = true;

    /// <summary>
    /// Reads and writes the fSampleFolderToLaunch field of this partial class; the welcome form can
    /// set it during ShowWelcome to ask for a folder to be opened.
    /// </summary>
    public string PendingFolder { get { return fSampleFolderToLaunch; } set { fSampleFolderToLaunch = value; } }
    
    public abstract bool TryOpenFolder(string aFolderName);
    public abstract void AddAssemblyTab(Assembly aAssembly, string aTabName);

    /// <summary>
    /// Capability flags default to off; a subclass overrides the ones its host supports.
    /// </summary>
    public virtual bool SupportsFolders { get { return false; } }
    public virtual bool SupportsCustomTabs { get { return false; } }
    public virtual bool SupportsPluginLoading { get { return false; } }
    public virtual bool AllowsOffline { get { return false; } }
    public virtual bool AllowsTrialMode { get { return false; } }
    public virtual bool HasWelcomeScreen { get { return false; } }
    public virtual bool HasStatusBar { get { return false; } }
    public virtual bool HasActivationPrompt { get { return false; } }
    public virtual bool HasUpgradeOffer { get { return false; } }
    public virtual bool RequiresRegistration { get { return false; } }

    public abstract string ApplicationName { get; }
    public abstract string ApplicationVersion { get; }
    public abstract int LicenseEdition { get; }

    public void ShowWelcome([System.Runtime.InteropServices.DefaultParameterValue(false)] bool aShowAlways) {
        // Clearing first means a folder chosen in an earlier showing is not reopened when the form
        // closes without a new choice.
        fSampleFolderToLaunch = null; // reset in case form is used more then once

        WelcomeForm.ShowIfNeeded(aShowAlways);

        // Only a non-empty value left after the form closes is opened, and the boolean result of
        // TryOpenFolder is not used.
        if (!string.IsNullOrEmpty(fSampleFolderToLaunch)) TryOpenFolder(fSampleFolderToLaunch);
    }

    public void InitializeAssemblies() {
        // The steps run in a fixed order: extend the path, register from the base and subclass
        // assemblies, load what was registered, then install pending components.
        AddinManagement.AddinManager.AppendAssemblyFolderToPath();
        AddinManagement.AddinManager.RegisterAddins(typeof(IdeServices).Assembly);
        AddinManagement.AddinManager.RegisterAddins(this.GetType().Assembly);
        AddinManagement.AddinManager.LoadRegisteredAddins();
        AddinManagement.AddinManager.InstallPendingComponents();
    }

    public virtual void ShowMessage(string aMessage) {
    }

    /// <summary>
    /// Asks the shared LicenseManager for a licence with the trailing flag set to true and returns
    /// its result as an int. x must be a date in yyyy-MM-dd form, or ParseExact throws before any
    /// licence call. pt is cast directly to SampleState. userId becomes null when there is no
    /// licence, "trial" for a manual licence or for any kind other than Secondary, and otherwise
    /// comes from the stored UserID setting.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public static int ValidateLicenseWithTrial(string x, string pv, int pt, int edt, int vi, Guid gId, bool cLv, out string userId) {
        lock (typeof(IdeServices)) {
            if (activation == null) {
                activation = new AddinManagement.LicenseManager();
                activation.AddDialogHandler(new AddinManagement.ItemCallback(AddinManagement.LicenseManager.ShowExternalDialog));
            }
            AddinManagement.LicenseInfo l;
            var ret = (int)activation.GetLicense(pv, (AddinManagement.SampleState)pt, gId, edt, vi, cLv, DateTime.ParseExact(x, "yyyy-MM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo), true, out l);

            if (l == null) {
                userId = null;
            } else if (l.IsManual()) {
                userId = "trial";
            } else if (l.LicenseType() != AddinManagement.ResourceKind.Secondary) {
                userId = "trial";
            } else {
                // A missing UserID setting gives "default".
                userId = activation.GetUserSetting("UserID");
                if (userId == null) {
                    userId = "default";
                } else {
                    try {
                        // A GUID string is turned into its 16 bytes, reversed and Base64-encoded,
                        // giving 24 characters ending in "==". A setting that is not a GUID fails
                        // in the constructor, and the catch leaves the raw string as the id.
                        var g = new Guid(userId);
                        var d = g.ToByteArray();
                        System.Array.Reverse(d);
                        userId = Convert.ToBase64String(d);
                    } catch { }
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// Shows the licence dialog with the same arguments, then re-reads the licence through
    /// ValidateLicenseWithTrial. The nested lock on the same type does not block, because Monitor
    /// locks are reentrant for the thread that holds them.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public static int RefreshLicense(string x, string pv, int pt, int edt, int vi, Guid gId, bool cLv, out string userId) {
        lock (typeof(IdeServices)) {
            if(activation == null) {
                activation = new AddinManagement.LicenseManager();
                activation.AddDialogHandler(new AddinManagement.ItemCallback(AddinManagement.LicenseManager.ShowExternalDialog));
            }
            activation.ShowLicenseDialog(pv, (AddinManagement.SampleState)pt, gId, edt, vi, cLv, DateTime.ParseExact(x, "yyyy-MM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo));
            return ValidateLicenseWithTrial(x, pv, pt, edt, vi, gId, cLv, out userId);
        }
    }

    /// <summary>
    /// Follows the same flow as ValidateLicenseWithTrial, but passes false as the trailing
    /// GetLicense flag and maps a manual licence to "default" rather than "trial".
    /// </summary>
    public static int ValidateLicense(string x, string pv, int pt, int edt, int vi, Guid gId, bool cLv, out string userId) {
        lock (typeof(IdeServices)) {
            if (activation == null) {
                activation = new AddinManagement.LicenseManager();
                activation.AddDialogHandler(new AddinManagement.ItemCallback(AddinManagement.LicenseManager.ShowExternalDialog));
            }
            AddinManagement.LicenseInfo l;
            var ret = (int)activation.GetLicense(pv, (AddinManagement.SampleState)pt, gId, edt, vi, cLv, DateTime.ParseExact(x, "yyyy-MM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo), false, out l);

            if (l == null) {
                userId = null;
            } else if (l.IsManual()) {
                userId = "default";
            } else if (l.LicenseType() != AddinManagement.ResourceKind.Secondary) {
                userId = "trial";
            } else {
                userId = activation.GetUserSetting("UserID");
                if (userId == null) {
                    userId = "default";
                } else {
                    try {
                        var g = new Guid(userId);
                        var d = g.ToByteArray();
                        System.Array.Reverse(d);
                        userId = Convert.ToBase64String(d);
                    } catch { }
                }
            }
            return ret;
        }
    }
}
