using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using Addins;

namespace AddinManagement
{
	/// <summary>
	/// Finds the licence record of a product among the licence files of the current user and tells
	/// whether it covers the given build. Records are key=value lines (see LicenseInfo) in
	/// "*.license" files under the user's application data folder; user settings such as UserID and
	/// the address of the licence server are values under HKCU\Software\BranoMex\Everwood\License.
	/// No record is ever made here: it comes from the licence server or is imported by the user.
	/// </summary>
	internal class LicenseManager
	{
		const string SettingsKey = @"Software\BranoMex\Everwood\License";

		ItemCallback dialogHandlers;

		public LicenseManager()
		{
		}

		public static string LicenseFolder()
		{
			return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BranoMex"), "Licenses");
		}

		public void AddDialogHandler(ItemCallback handler)
		{
			dialogHandlers += handler;
		}

		/// <summary>
		/// Returns the value stored under the licence settings key, or null when there is none.
		/// </summary>
		public string GetUserSetting(string name)
		{
			using (var key = Registry.CurrentUser.OpenSubKey(SettingsKey))
				return key?.GetValue(name) as string;
		}

		/// <summary>
		/// Every readable record of the product and edition (or of any edition); records that do
		/// not parse are skipped. Trial records count only when a trial is allowed.
		/// </summary>
		IEnumerable<LicenseInfo> FindLicenses(string product, SampleState edition, DateTime buildDate, bool allowTrial)
		{
			var folder = LicenseFolder();
			if (!Directory.Exists(folder))
				yield break;
			foreach (var file in Directory.GetFiles(folder, "*.license"))
			{
				LicenseInfo info;
				try
				{
					info = new LicenseInfo(file, File.GetLastWriteTimeUtc(file), buildDate, File.ReadAllLines(file));
				}
				catch (Exception)
				{
					continue;
				}
				if (info.ProductName() != product)
					continue;
				if (info.Edition() != edition && info.Edition() != SampleState.Finished)
					continue;
				if (!allowTrial && info.LicenseType() == ResourceKind.Tertiary)
					continue;
				yield return info;
			}
		}

		/// <summary>
		/// Picks the best record for the product and checks it against the build. Missing with a
		/// null licence when there is none; TrialActive (0) when the record covers the build.
		/// </summary>
		public LicenseStatus GetLicense(string product, SampleState edition, Guid buildId, int major, int minor, bool beta, DateTime buildDate, bool allowTrial, out LicenseInfo license)
		{
			license = null;
			foreach (var info in FindLicenses(product, edition, buildDate, allowTrial))
			{
				if (!info.IsAtLeastVersion(minor, major))
					continue;
				if (license == null || info.Supersedes(license))
					license = info;
			}
			if (license == null)
				return LicenseStatus.Missing;

			if (license.LicenseEnd() != null && license.LicenseEnd().Value.Date < DateTime.UtcNow.Date)
				return license.LicenseType() == ResourceKind.Tertiary ? LicenseStatus.TrialExpired : (beta ? LicenseStatus.BetaExpired : LicenseStatus.FileExpired);
			if (license.SubscriptionEnd() != null && license.SubscriptionEnd().Value.Date < buildDate.Date)
				return LicenseStatus.SubExpired;
			if (beta && !license.AllowBeta())
				return LicenseStatus.BetaLicenseRequired;
			if (!beta && !license.AllowFinal())
				return LicenseStatus.ReleaseLicenseRequired;
			return LicenseStatus.TrialActive;
		}

		/// <summary>
		/// Asks the licence server for the product's record and stores what it sends. Returns false
		/// when no server is set or the server refuses.
		/// </summary>
		public bool DownloadLicense(string product, SampleState edition, Guid buildId, int major, int minor, bool beta, DateTime buildDate)
		{
			var server = GetUserSetting("Server");
			if (string.IsNullOrEmpty(server))
				return false;
			var url = String.Format("{0}?product={1}&edition={2}&version={3}.{4}&build={5}&beta={6}&date={7:yyyy-MM-dd}&user={8}",
				server, Uri.EscapeDataString(product ?? ""), (int)edition, major, minor, buildId, beta ? 1 : 0, buildDate, Uri.EscapeDataString(GetUserSetting("UserID") ?? ""));
			string record;
			try
			{
				using (var client = new WebClient())
					record = client.DownloadString(url);
			}
			catch (WebException)
			{
				return false;
			}
			if (string.IsNullOrEmpty(record))
				return false;
			Directory.CreateDirectory(LicenseFolder());
			File.WriteAllText(Path.Combine(LicenseFolder(), product + "-" + buildId.ToString("N") + ".license"), record);
			return true;
		}

		/// <summary>
		/// Copies a licence file the user picked into the licence folder.
		/// </summary>
		public bool ImportLicense(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return false;
			Directory.CreateDirectory(LicenseFolder());
			File.Copy(path, Path.Combine(LicenseFolder(), Path.GetFileNameWithoutExtension(path) + ".license"), true);
			return true;
		}

		/// <summary>
		/// Lets the handlers ask the user what to do about the product's licence, then downloads or
		/// imports as chosen.
		/// </summary>
		public void ShowLicenseDialog(string product, SampleState edition, Guid buildId, int major, int minor, bool beta, DateTime buildDate)
		{
			if (dialogHandlers == null)
				return;
			var args = new ComponentInstallEventArgs(this, product, buildId, edition, major, minor, beta, buildDate, ProjectKind.Zero, 0);
			dialogHandlers(this, args);
			switch (args.State())
			{
				case SampleKind.Extra:
					if (!DownloadLicense(product, edition, buildId, major, minor, beta, buildDate))
						args.SetMessage("The licence server sent no licence.");
					break;
				case SampleKind.Legacy:
					ImportLicense(args.Path());
					break;
			}
		}

		/// <summary>
		/// The default dialog: offers to download the licence (Yes) or to go on without one (No).
		/// </summary>
		public static void ShowExternalDialog(LicenseManager manager, ComponentInstallEventArgs args)
		{
			var answer = MessageBox.Show(String.Format("No licence was found for {0} {1}.{2}.\n\nDownload your licence from the licence server now?", args.ComponentName(), args.Major(), args.Minor()), "BranoMex Licensing", MessageBoxButtons.YesNo);
			args.SetState(answer == DialogResult.Yes ? SampleKind.Extra : SampleKind.Default);
		}
	}
}
