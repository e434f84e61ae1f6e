/*
 * Builds a welcome dialog for one product. init fills the header image, title, video link and wiki
 * link from the ProductInfo, then reads sample folder locations from the product's registry key
 * into the combo box. Picking a combo entry lists its subfolders. Opening a sample stores its path
 * in IdeServices.Instance.PendingFolder and closes with DialogResult.Abort, while closing the
 * dialog yields Cancel. The link handlers launch URLs through the shell, and the wiki handler may
 * first replace the product's wiki URL with a language-specific one.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Diagnostics;
using AddinManagement;

namespace BranoMex.Everwood
{
  internal partial class WelcomeProductInfoForm : Form
  {
    /// <summary>
    /// Kept so the link handlers can read the product's URLs after init has finished.
    /// </summary>
    private ProductInfo fWelcomeProduct;

    internal WelcomeProductInfoForm(ProductInfo aWelcomeProduct)
    {
      // InitializeComponent creates every control that init writes to, so it has to run first.
      InitializeComponent();
      init(aWelcomeProduct);
    }

    private void init(ProductInfo aWelcomeProduct)
    {
      this.fWelcomeProduct = aWelcomeProduct;
      this.pnl_Top.BackgroundImage = aWelcomeProduct.Icon();
      this.pnl_Top.BackgroundImageLayout = ImageLayout.Stretch;
      // The panel height matches the image height, so the Stretch layout scales the image only
      // horizontally.
      this.pnl_Top.Height = aWelcomeProduct.Icon().Height;
      this.Text = WelcomeText.WelcomeTo(aWelcomeProduct.DisplayName());
      // Without a video URL the link is hidden and the video labels are greyed out. Otherwise only
      // the no-video notice is hidden.
      if (aWelcomeProduct.VideoUrl() != null)
      {
        this.lbl_NoVideo.Visible = false;
      }
      else
      {
        this.lbl_VideoLink.Visible = false;
        this.lbl_Video0.Enabled = false;
        this.lbl_Video.Enabled = false;
        this.lbl_Video2.Enabled = false;
      }

      if (aWelcomeProduct.WikiUrl2() != null)
      {
        string link = aWelcomeProduct.WikiUrl2();
        int index = link.IndexOf('/', 10);
        if (index > 0)
        {
          link = link.Substring(0, index);
        }
        this.lbl_DevCenterLink.Text = link;
      }
      else
      {
        this.lbl_DevCenterLink.Text = "http://wiki.vendor.example";
      }
      // Makes the whole text clickable. It must follow the text assignment, since the length is
      // read from it.
      this.lbl_DevCenterLink.LinkArea = new System.Windows.Forms.LinkArea(0, this.lbl_DevCenterLink.Text.Length);

      this.lbl_Samples.Text = this.lbl_Samples.Text.Replace("%PRODUCT%", aWelcomeProduct.DisplayName());
      this.lbl_Video.Text = this.lbl_Video.Text.Replace("%PRODUCT%", aWelcomeProduct.DisplayName());
      this.lbl_DevCenter.Text = this.lbl_DevCenter.Text.Replace("%PRODUCT%", aWelcomeProduct.DisplayName());

      // Stays true unless the .NET samples use a By Language or By Category structure. The Delphi
      // block later uses it to pick the caption of its single-folder entry.
      bool samplesExisting = true;

      // A missing Folder value gives null, and Directory.Exists(null) is false, so the whole
      // listing is skipped.
      if ((IdeServices.Instance != null) && (IdeServices.Instance.HasWelcomeScreen))
      {
        RegistryKey key = aWelcomeProduct.RegistryKey().OpenSubKey("Samples for .NET");
        if (key != null)
        {
          string name = (string)key.GetValue("Folder");
          if (Directory.Exists(name))
          {
            string structure = (string)key.GetValue("Structure");
            string defaultLanguage = (string)key.GetValue("Default");
            switch (structure)
            {
              case "By Language":
              case "By Category":
                if (structure == "By Language")
                  this.lbl_Language.Text = WelcomeText.WelcomeLanguage() + ":";
                else
                  this.lbl_Language.Text = WelcomeText.WelcomeCategory() + ":";
                string[] directories = Directory.GetDirectories(name);
                if (directories != null)
                {
                  foreach (var folder in directories)
                  {
                    // Names are compared lower-cased. The "oxygene", "c#" and "vb" folders are
                    // skipped when their matching IdeServices flag is false, and "server" is
                    // skipped every time.
                    string folderName = Path.GetFileName(folder).ToLower();
                    if ((!IdeServices.Instance.HasStatusBar) && folderName.Equals("oxygene"))
                      continue;
                    if ((!IdeServices.Instance.HasActivationPrompt) && folderName.Equals("c#"))
                      continue;
                    if ((!IdeServices.Instance.HasUpgradeOffer) && folderName.Equals("vb"))
                      continue;
                    if (folderName.Equals("server"))
                      continue;
                    this.cb_Languages.Items.Add(new FileEntry(folder));
                  }
                }
                samplesExisting = false;
                break;
              default:
                // Any other Structure value, including a missing one, adds the whole folder as a
                // single entry.
                this.cb_Languages.Items.Add(new FileEntry(name, WelcomeText.WelcomeNetSample()));
                break;
            }

            // Selects the entry whose text equals the Default value, and leaves no selection if
            // none matches. Without a Default value the first entry is selected. A change of
            // selection fills the sample list through cb_Languages_SelectedIndexChanged.
            if (this.cb_Languages.Items.Count > 0)
            {
              if (defaultLanguage != null)
              {
                for (int i = 0; i < this.cb_Languages.Items.Count; i++)
                {
                  if (this.cb_Languages.Items[i].ToString() == defaultLanguage)
                  {
                    this.cb_Languages.SelectedIndex = i;
                    break;
                  }
                }
              }
              else
              {
                this.cb_Languages.SelectedIndex = 0;
              }
            }
          }
        }
      }

      if ((IdeServices.Instance != null) && (IdeServices.Instance.SupportsFolders))
      {
        // Runs after the .NET block and appends to the same combo box, so both sample sets can
        // appear together.
        RegistryKey key = aWelcomeProduct.RegistryKey().OpenSubKey("Samples for Delphi");
        if (key != null)
        {
          string name = (string)key.GetValue("Folder");
          if (Directory.Exists(name))
          {
            string structure = (string)key.GetValue("Structure");
            switch (structure)
            {
              case "By Category":
                // "By Category".Substring(3) gives "Category", which overwrites the label set by
                // the .NET block.
                this.lbl_Language.Text = structure.Substring(3) + ":";
                string[] directories = Directory.GetDirectories(name);
                if (directories != null)
                {
                  foreach (var folder in directories)
                  {
                    this.cb_Languages.Items.Add(new FileEntry(folder));
                  }
                }
                break;
              default:
                if (samplesExisting)
                {
                  this.cb_Languages.Items.Add(new FileEntry(name, "Delphi Samples"));
                }
                else
                {
                  this.cb_Languages.Items.Add(new FileEntry(name, "Delphi for Win32"));
                }
                break;
            }
          }
          // Whenever the Delphi key exists and the combo has entries, this resets the selection to
          // the first entry, replacing any Default-based choice made above.
          if (this.cb_Languages.Items.Count > 0)
          {
            this.cb_Languages.SelectedIndex = 0;
          }
        }
      }
    }

    /// <summary>
    /// Also wired to clicks on the top and main panels, so clicking the dialog background closes it
    /// with Cancel.
    /// </summary>
    private void CloseBox_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.Cancel;
      this.Close();
    }

    /// <summary>
    /// Lists every subfolder of the chosen entry except "_old", compared case-insensitively. The
    /// list is cleared only after GetDirectories returns.
    /// </summary>
    private void cb_Languages_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (this.cb_Languages.SelectedIndex > -1)
      {
        FileEntry item = (FileEntry)this.cb_Languages.SelectedItem;
        string[] directories = Directory.GetDirectories(item.FilePath);
        this.lb_Samples.Items.Clear();
        string folder;
        if (directories != null)
        foreach (var file in directories)
        {
            folder = file;
            if (Path.GetFileName(folder).ToLower() != "_old")
              this.lb_Samples.Items.Add(new FileEntry(folder));
        }

        // Mirrors the filter in init: the oxygene samples are shown but cannot be opened without
        // the status-bar flag.
        if ((Path.GetFileName(item.FilePath).ToLower() == "oxygene") && (!IdeServices.Instance.HasStatusBar))
          this.lb_Samples.Enabled = false;
        else
          this.lb_Samples.Enabled = true;
      }
    }

    /// <summary>
    /// Shared by double-click and the Open button. Abort lets the caller tell opening a sample
    /// apart from closing with Cancel.
    /// </summary>
    private void lb_Samples_DoubleClick(object sender, EventArgs e)
    {
      if (!this.lb_Samples.Enabled)
        return;
      if (this.lb_Samples.SelectedIndex >= 0)
      {
        IdeServices.Instance.PendingFolder = ((FileEntry)this.lb_Samples.SelectedItem).FilePath;
        this.DialogResult = DialogResult.Abort;
        this.Close();
      }
    }

    private void lb_Samples_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The Open button needs both an enabled list and a selected item.
      this.btn_OpenSample.Enabled = this.lb_Samples.Enabled && (this.lb_Samples.SelectedIndex >= 0);
    }

    private void lbl_VideoLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      ProcessStartInfo startInfo = new ProcessStartInfo();
      startInfo.UseShellExecute = true;
      // This link is visible only when VideoUrl is non-null.
      startInfo.FileName = this.fWelcomeProduct.VideoUrl();
      Process.Start(startInfo);
    }

    private void lbl_DevCenterLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      ProcessStartInfo startInfo = new ProcessStartInfo();
      startInfo.UseShellExecute = true;
     
            // For a partner wiki URL, picks a language path from the UI culture before launching.
            // For example, de-DE gives "DE" and then /de, and ja-JP gives "JA" and then /ja. Any
            // other language gets /en. The check runs again on each click.
            if ((fWelcomeProduct.WikiUrl2() ?? "").Contains("http://wiki.partner.example"))
            {
                string lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant();
                if (lang == "DE")
                    fWelcomeProduct.WikiUrl2("http://wiki.partner.example/de");
                else if (lang == "FR")
                    fWelcomeProduct.WikiUrl2("http://wiki.partner.example/fr");
                else if (Array.IndexOf(new[] { "JP", "JA" }, lang, 0, 2) > -1)
                    fWelcomeProduct.WikiUrl2("http://wiki.partner.example/ja");
                else
                    fWelcomeProduct.WikiUrl2("http://wiki.partner.example/en");
            }


            // Falls back to the same default address the label shows when no wiki URL is set.
            startInfo.FileName = fWelcomeProduct.WikiUrl2() ?? "http://wiki.vendor.example";
      Process.Start(startInfo);
    }

    private void pb_Wiki_Click(object sender, EventArgs e)
    {
      // Passing null args is fine here, because the handler never reads them.
      lbl_DevCenterLink_LinkClicked(sender, null);
    }

  }

}
