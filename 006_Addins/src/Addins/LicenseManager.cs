namespace Addins
{
    using System;

    /// <summary>
    /// The licence manager as IdeServices.ConfirmLicense and its siblings use it. The record lookup,
    /// checks, download and dialog are AddinManagement.LicenseManager's; this class hands its
    /// answers on in the Addins types (ProductTier, LicenseInfo, LicenseEventArgs).
    /// </summary>
    internal sealed class LicenseManager
    {
        private readonly AddinManagement.LicenseManager fManager = new AddinManagement.LicenseManager();

        public event LicenseDialogHandler OnLicenseDialogNeeded;

        /// <summary>
        /// With aWithDialog the OnLicenseDialogNeeded handlers are asked when a licence dialog is
        /// needed.
        /// </summary>
        public LicenseManager(bool aWithDialog)
        {
            if (aWithDialog)
                fManager.AddDialogHandler((m, e) => OnLicenseDialogNeeded?.Invoke(this, new LicenseEventArgs(e)));
        }

        public static void DefaultLicenseNeeded(LicenseManager aSender, LicenseEventArgs ea)
        {
            AddinManagement.LicenseManager.ShowExternalDialog(aSender.fManager, ea.Args);
        }

        public LicenseStatus ConfirmService(string aProductId, ProductTier aEdition, Guid aBuildId, int aMajor, int aMinor, bool aBeta, DateTime aBuildDate, bool aAllowTrial, out LicenseInfo aLicense)
        {
            AddinManagement.LicenseInfo lInfo;
            var lStatus = fManager.GetLicense(aProductId, (AddinManagement.SampleState)aEdition, aBuildId, aMajor, aMinor, aBeta, aBuildDate, aAllowTrial, out lInfo);
            aLicense = lInfo != null ? new LicenseInfo(lInfo) : null;
            return lStatus;
        }

        public void DownloadLicenseForService(string aProductId, ProductTier aEdition, Guid aBuildId, int aMajor, int aMinor, bool aBeta, DateTime aBuildDate)
        {
            fManager.DownloadLicense(aProductId, (AddinManagement.SampleState)aEdition, aBuildId, aMajor, aMinor, aBeta, aBuildDate);
        }

        public string this[string aName]
        {
            get { return fManager.GetUserSetting(aName); }
        }
    }

    /// <summary>
    /// A licence record as ConfirmLicense reads it.
    /// </summary>
    internal sealed class LicenseInfo
    {
        private readonly AddinManagement.LicenseInfo fInfo;

        public LicenseInfo(AddinManagement.LicenseInfo aInfo)
        {
            fInfo = aInfo;
        }

        public bool DefaultTrial
        {
            get { return fInfo.IsManual(); }
        }

        /// <summary>
        /// ResourceKind Primary, Secondary and Tertiary are Error, Full and Trial.
        /// </summary>
        public LicenseType LicenseType
        {
            get { return (LicenseType)(int)fInfo.LicenseType(); }
        }
    }

    internal sealed class LicenseEventArgs : EventArgs
    {
        public LicenseEventArgs(AddinManagement.ComponentInstallEventArgs aArgs)
        {
            Args = aArgs;
        }

        public AddinManagement.ComponentInstallEventArgs Args { get; private set; }
    }
}
