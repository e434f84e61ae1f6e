/*
 * Abstract base for an IDE host with one instance, offering the add-in layer startup steps,
 * feature flags and license checks. The constructor records the first instance in fInstance, which
 * Instance returns; a second construction throws. ShowWelcomeForm and SampleFolderToLaunch work
 * together: a folder set while the welcome form is up is opened afterwards through the host. The
 * three static license methods share one lazily created LicenseManager and serialize on a lock on
 * the IdeServices type, turning the check into an integer status and a user identifier.
 */
namespace BranoMex.Everwood
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using System.Reflection;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Cryptography;
    using System.Web;
    using System.Globalization;
    using System.Xml.Serialization;
    using BranoMex.Everwood;
    using BranoMex.Everwood.Live;
    using System.Runtime.InteropServices;
    using Addins;

    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public abstract partial class IdeServices 
    {
        /// <summary>
        /// Shared by all three license methods and created on first use under the type lock, so the
        /// dialog handler is attached exactly once.
        /// </summary>
        private static LicenseManager fLicenses;
        protected static IdeServices fInstance;
        /// <summary>
        /// Cleared before the welcome form shows and read right after; a non-empty value there is
        /// opened as a project or solution.
        /// </summary>
        private string fSampleFolderToLaunch;

        public IdeServices()
        {
            // Only the first instance is kept; building another throws, and the new object is not
            // registered.
            if (fInstance != null)
                throw new Exception("BranoMex.Everwood.IdeServices singleton already instantiated.");
            fInstance = this;
        }

        /// <summary>
        /// Called by ShowWelcomeForm with the folder set during the welcome form.
        /// </summary>
        public abstract bool OpenProjectOrSolutionFromFolder(string aFolderName);

        public void Initialized()
        {
        }

        public void ShowWelcomeForm(bool aShowAlways = false)
        {
            Live.Live.WelcomeLogin();
            // Cleared first so a folder left from an earlier call is not opened again.
            fSampleFolderToLaunch = null;

            WelcomeForm.ShowIfNeeded(aShowAlways);

            if (!String.IsNullOrEmpty(fSampleFolderToLaunch)) {
                // Opens whatever folder was set while WelcomeForm.ShowIfNeeded ran; null or empty
                // means nothing to open.
                OpenProjectOrSolutionFromFolder(fSampleFolderToLaunch);
            }
        }

        public void InitializeAddinManager()
        {
            AddinLoader.AddAssemblyFolderToPath();
            // Registers add-in types from both this base assembly and the concrete host's
            // assembly, which may be the same one, before loading and installing.
            AddinLoader.RegisterAddinTypes(typeof(IdeServices).Assembly);
            AddinLoader.RegisterAddinTypes(this.GetType().Assembly);
            AddinLoader.LoadRegisteredAssemblies();
            AddinLoader.InstallPendingAssemblies();
        }

        public abstract void InstallAssemblyIntoPalette(Assembly aAssembly, string aTabName, Action<string> aMessage);

        public abstract string IdeName { get; }
        public abstract string IdeNameEx { get; }
        public abstract int IdeVersion { get; }
        /// <summary>
        /// Empty hook here; subclasses may override.
        /// </summary>
        public virtual void InitializeIdeServices()
        {
        }

        public virtual void ShowStartupMessage(string aMessage)
        {
        }

        [Obfuscation(Exclude = true)]
        public static int ConfirmLicense(string aBuildDateStr, string PID, int PNO, int MAJ, int MIN, Guid BUID, bool CID, out string UID)
        {
            // UID starts null and stays null when no license info comes back.
            UID = null;
            // The lock is on the IdeServices type, shared with the other license methods; it is
            // re-entrant, which DownloadAndConfirmLicense relies on when it calls this method.
            lock (typeof(IdeServices))
            {
                if (fLicenses == null)
                {
                    fLicenses = new LicenseManager(true);
                    fLicenses.OnLicenseDialogNeeded += LicenseManager.DefaultLicenseNeeded;
                }
                LicenseInfo lic;

                // The build date must match yyyy-MM-dd exactly under the invariant culture; any
                // other form throws FormatException before the license check runs.
                DateTime dtd = DateTime.ParseExact(aBuildDateStr, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
                // PNO is cast to ProductTier (2 gives Professional) and true is passed here, where
                // ConfirmLicenseWithoutTrial passes false; the status enum returned is handed back
                // as an int.
                var res = (Int32)fLicenses.ConfirmService(PID, (ProductTier)PNO, BUID, MAJ, MIN, CID, dtd, true, out lic);
                if (lic != null)
                {
                    // A default trial and any non-Full license both report "trial".
                    if (lic.DefaultTrial)
                        UID = "trial";
                    else if (lic.LicenseType != LicenseType.Full)
                        UID = "trial";
                    else
                    {
                        // Full licenses report the stored UserID, or "default" when none is
                        // stored.
                        UID = fLicenses["UserID"];
                        if (UID == null)
                            UID = "default";
                        else
                        {
                            try
                            {
                                // A GUID string becomes its 16 bytes reversed and Base64-encoded,
                                // a 24-character string ending in ==; a string that is not a GUID
                                // throws here and UID keeps the raw text.
                                var g = new Guid(UID);
                                var b = g.ToByteArray();
                                Array.Reverse(b);
                                UID = Convert.ToBase64String(b);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                return res;
            }
        }

        [Obfuscation(Exclude = true)]
        public static int DownloadAndConfirmLicense(string aBuildDateStr, string PID, int PNO, int MAJ, int MIN, Guid BUID, bool CID, out string UID)
        {
            // Downloads first, then confirms through ConfirmLicense inside the same lock, which
            // re-enters it; the date is parsed twice, and a bad date throws before any download.
            lock (typeof(IdeServices))
            {
                if (fLicenses == null)
                {
                    fLicenses = new LicenseManager(true);
                    fLicenses.OnLicenseDialogNeeded += LicenseManager.DefaultLicenseNeeded;
                }

                DateTime dtd = DateTime.ParseExact(aBuildDateStr, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);

                fLicenses.DownloadLicenseForService(PID, (ProductTier)PNO, BUID, MAJ, MIN, CID, dtd);

                return ConfirmLicense(aBuildDateStr, PID, PNO, MAJ, MIN, BUID, CID, out UID);
            }
        }

        [Obfuscation(Exclude = true)]
        public static int ConfirmLicenseWithoutTrial(string aBuildDateStr, string PID, int PNO, int MAJ, int MIN, Guid BUID, bool CID, out string UID)
        {
            UID = null;
            lock (typeof(IdeServices))
            {
                if (fLicenses == null)
                {
                    fLicenses = new LicenseManager(true);
                    fLicenses.OnLicenseDialogNeeded += LicenseManager.DefaultLicenseNeeded;
                }

                LicenseInfo lic;
                DateTime dtd = DateTime.ParseExact(aBuildDateStr, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
                // Same as ConfirmLicense except false is passed here and a default trial reports
                // "default" rather than "trial".
                var res = (Int32)fLicenses.ConfirmService(PID, (ProductTier)PNO, BUID, MAJ, MIN, CID, dtd, false, out lic);
                if (lic != null)
                {
                    if (lic.DefaultTrial)
                        UID = "default";
                    else if (lic.LicenseType != LicenseType.Full)
                        UID = "trial";
                    else
                    {
                        UID = fLicenses["UserID"];
                        if (UID == null)
                            UID = "default";
                        else
                        {
                            try
                            {
                                var g = new Guid(UID);
                                var b = g.ToByteArray();
                                Array.Reverse(b);
                                UID = Convert.ToBase64String(b);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Null until the first subclass is constructed.
        /// </summary>
        public static IdeServices Instance { get { return fInstance; } }
        /// <summary>
        /// The host's services for the classic add-ins (AddinManager, SampleInfo, Welcome); set by the host.
        /// </summary>
        public static IIdeServices GlobalIdeServices { get; set; }
        /// <summary>
        /// Every feature flag is false here; a host subclass overrides the ones it supports.
        /// </summary>
        public virtual bool IdeSupportsDelphiWin32   { get { return false; } }
        public virtual bool IdeSupportsDelphiWin64   { get { return false; } }
        public virtual bool IdeSupportsDelphiMac     { get { return false; } }
        public virtual bool IdeSupportsDelphiLinux   { get { return false; } }
        public virtual bool IdeSupportsCppBuilderWin32 { get { return false; } }
        public virtual bool IdeSupportsDotNet        { get { return false; } }
        public virtual bool IdeSupportsJava          { get { return false; } }

        public virtual bool IdeSupportsCocoa          { get { return false; } }
        public virtual bool IdeSupportsIsland          { get { return false; } }
        public virtual bool IdeSupportsElements { get { return false; } }

        public virtual bool IdeSupportsOxygene       { get { return false; } }
        public virtual bool IdeSupportsOxygeneEchoes { get { return false; } }
        public virtual bool IdeSupportsOxygeneCooper { get { return false; } }
        public virtual bool IdeSupportsOxygeneNougat { get { return false; } }
        public virtual bool IdeSupportsOxygeneIsland { get { return false; } }

        public virtual bool IdeSupportsHydrogene       { get { return false; } }
        public virtual bool IdeSupportsHydrogeneEchoes { get { return false; } }
        public virtual bool IdeSupportsHydrogeneCooper { get { return false; } }
        public virtual bool IdeSupportsHydrogeneNougat { get { return false; } }
        public virtual bool IdeSupportsHydrogeneIsland { get { return false; } }

        public virtual bool IdeSupportsSilver       { get { return false; } }
        public virtual bool IdeSupportsSilverEchoes { get { return false; } }
        public virtual bool IdeSupportsSilverCooper { get { return false; } }
        public virtual bool IdeSupportsSilverNougat { get { return false; } }
        public virtual bool IdeSupportsSilverIsland { get { return false; } }

        public virtual bool IdeSupportsJavaLanguage { get { return false; } }
        public virtual bool IdeSupportsJavaScript { get { return false; } }
        public virtual bool IdeSupportsVisualCSharp { get { return false; } }
        public virtual bool IdeSupportsVisualBasic  { get { return false; } }
        /// <summary>
        /// Read by ShowWelcomeForm right after WelcomeForm.ShowIfNeeded returns; ShowWelcomeForm
        /// clears it before showing the form.
        /// </summary>
        public string SampleFolderToLaunch
        {
            get { return fSampleFolderToLaunch; }
            set { fSampleFolderToLaunch = value; }
        }
    }
}
