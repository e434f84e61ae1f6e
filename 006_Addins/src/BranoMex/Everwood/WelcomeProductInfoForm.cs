/*
 * Shows a fixed-size welcome dialog for a product. It displays the product's logo, a video link, a
 * documentation link and a sample picker with up to three steps, filled from the product's
 * registry key and the folders it names. The constructor builds the controls, then InitializeView
 * fills them and decides whether the first combo box lists platforms or goes straight to sample
 * groups through FillLevelTwo. Picking a platform calls FillLevelTwo, and picking a group calls
 * FillLevelThree, which lists the samples. Opening a sample stores its folder on
 * IdeServices.Instance and closes with DialogResult.Abort, while closing otherwise gives
 * DialogResult.Cancel.
 */
namespace BranoMex.Everwood;

using System;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Addins;

internal sealed class WelcomeProductInfoForm : Form {
    private Panel pnl_Top;
    private Panel panel1;
    private Button btn_Close;
    private Label lbl_Language;
    private Label label2;
    private Label lbl_Samples;
    private ListBox lb_Samples;
    private ComboBox cb_Languages;
    private Button btn_OpenSample;
    private Panel pnl_Video;
    private Label lbl_Video;
    private Panel panel2;
    private Label label6;
    private LinkLabel lbl_VideoLink;
    private Label lbl_NoVideo;
    private Label lbl_Video2;
    private Label lbl_DevCenter;
    private LinkLabel lbl_DevCenterLink;
    private Label lbl_Video0;
    private PictureBox pb_Wiki;
    private Label lbl_Language2;
    private ComboBox cb_Languages2;

    /// <summary>
    /// Kept so that FillLevelTwo and the link handlers can reach the product's registry key, video
    /// and docs after InitializeView returns.
    /// </summary>
    private Product fWelcomeProduct;
    /// <summary>
    /// True when at least two platform sample folders exist. cb_Languages then holds platform name
    /// strings and FillLevelTwo fills cb_Languages2. When false, cb_Languages holds SampleFolder
    /// items directly, and cb_Languages_SelectedIndexChanged casts by this flag.
    /// </summary>
    private bool fTwoLevels;

    /// <summary>
    /// Builds every control and loads texts, positions and images from the form's resources.
    /// btn_OpenSample's Click reuses lb_Samples_DoubleClick, so the button and a double-click
    /// behave alike. btn_Close is the CancelButton, so Escape also runs CloseClick.
    /// </summary>
    private void InitializeComponent() {
        ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WelcomeProductInfoForm));
        this.pnl_Top = new System.Windows.Forms.Panel();
        this.panel1 = new System.Windows.Forms.Panel();
        this.cb_Languages2 = new System.Windows.Forms.ComboBox();
        this.lbl_Language2 = new System.Windows.Forms.Label();
        this.pb_Wiki = new System.Windows.Forms.PictureBox();
        this.pnl_Video = new System.Windows.Forms.Panel();
        this.lbl_NoVideo = new System.Windows.Forms.Label();
        this.lbl_VideoLink = new System.Windows.Forms.LinkLabel();
        this.lbl_Video2 = new System.Windows.Forms.Label();
        this.lbl_Video = new System.Windows.Forms.Label();
        this.lbl_Video0 = new System.Windows.Forms.Label();
        this.btn_OpenSample = new System.Windows.Forms.Button();
        this.lbl_Samples = new System.Windows.Forms.Label();
        this.label2 = new System.Windows.Forms.Label();
        this.cb_Languages = new System.Windows.Forms.ComboBox();
        this.lbl_Language = new System.Windows.Forms.Label();
        this.lb_Samples = new System.Windows.Forms.ListBox();
        this.btn_Close = new System.Windows.Forms.Button();
        this.panel2 = new System.Windows.Forms.Panel();
        this.lbl_DevCenterLink = new System.Windows.Forms.LinkLabel();
        this.lbl_DevCenter = new System.Windows.Forms.Label();
        this.label6 = new System.Windows.Forms.Label();
        this.panel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize) (this.pb_Wiki)).BeginInit();
        this.pnl_Video.SuspendLayout();
        this.panel2.SuspendLayout();
        this.SuspendLayout();
        resources.ApplyResources(this.pnl_Top, "pnl_Top");
        this.pnl_Top.Name = "pnl_Top";
        resources.ApplyResources(this.panel1, "panel1");
        this.panel1.Controls.Add(this.cb_Languages2);
        this.panel1.Controls.Add(this.lbl_Language2);
        this.panel1.Controls.Add(this.pb_Wiki);
        this.panel1.Controls.Add(this.pnl_Video);
        this.panel1.Controls.Add(this.btn_OpenSample);
        this.panel1.Controls.Add(this.lbl_Samples);
        this.panel1.Controls.Add(this.label2);
        this.panel1.Controls.Add(this.cb_Languages);
        this.panel1.Controls.Add(this.lbl_Language);
        this.panel1.Controls.Add(this.lb_Samples);
        this.panel1.Controls.Add(this.btn_Close);
        this.panel1.Controls.Add(this.panel2);
        this.panel1.Name = "panel1";
        this.cb_Languages2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        resources.ApplyResources(this.cb_Languages2, "cb_Languages2");
        this.cb_Languages2.Name = "cb_Languages2";
        this.cb_Languages2.SelectedIndexChanged += new System.EventHandler(this.cb_Languages2_SelectedIndexChanged);
        resources.ApplyResources(this.lbl_Language2, "lbl_Language2");
        this.lbl_Language2.BackColor = System.Drawing.Color.Transparent;
        this.lbl_Language2.Name = "lbl_Language2";
        this.pb_Wiki.BackColor = System.Drawing.Color.Transparent;
        resources.ApplyResources(this.pb_Wiki, "pb_Wiki");
        this.pb_Wiki.Cursor = System.Windows.Forms.Cursors.Hand;
        this.pb_Wiki.Name = "pb_Wiki";
        this.pb_Wiki.TabStop = false;
        this.pb_Wiki.Click += new System.EventHandler(this.pb_Wiki_Click);
        this.pnl_Video.BackColor = System.Drawing.Color.Transparent;
        this.pnl_Video.Controls.Add(this.lbl_NoVideo);
        this.pnl_Video.Controls.Add(this.lbl_VideoLink);
        this.pnl_Video.Controls.Add(this.lbl_Video2);
        this.pnl_Video.Controls.Add(this.lbl_Video);
        this.pnl_Video.Controls.Add(this.lbl_Video0);
        resources.ApplyResources(this.pnl_Video, "pnl_Video");
        this.pnl_Video.Name = "pnl_Video";
        resources.ApplyResources(this.lbl_NoVideo, "lbl_NoVideo");
        this.lbl_NoVideo.Name = "lbl_NoVideo";
        resources.ApplyResources(this.lbl_VideoLink, "lbl_VideoLink");
        this.lbl_VideoLink.Name = "lbl_VideoLink";
        this.lbl_VideoLink.TabStop = true;
        this.lbl_VideoLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbl_VideoLink_LinkClicked);
        this.lbl_Video2.BackColor = System.Drawing.Color.Transparent;
        resources.ApplyResources(this.lbl_Video2, "lbl_Video2");
        this.lbl_Video2.Name = "lbl_Video2";
        this.lbl_Video.BackColor = System.Drawing.Color.Transparent;
        resources.ApplyResources(this.lbl_Video, "lbl_Video");
        this.lbl_Video.Name = "lbl_Video";
        this.lbl_Video0.BackColor = System.Drawing.Color.Transparent;
        resources.ApplyResources(this.lbl_Video0, "lbl_Video0");
        this.lbl_Video0.Name = "lbl_Video0";
        resources.ApplyResources(this.btn_OpenSample, "btn_OpenSample");
        this.btn_OpenSample.ForeColor = System.Drawing.SystemColors.ControlText;
        this.btn_OpenSample.Name = "btn_OpenSample";
        this.btn_OpenSample.Click += new System.EventHandler(this.lb_Samples_DoubleClick);
        this.lbl_Samples.BackColor = System.Drawing.Color.Transparent;
        resources.ApplyResources(this.lbl_Samples, "lbl_Samples");
        this.lbl_Samples.Name = "lbl_Samples";
        this.label2.BackColor = System.Drawing.Color.Transparent;
        resources.ApplyResources(this.label2, "label2");
        this.label2.Name = "label2";
        this.cb_Languages.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        resources.ApplyResources(this.cb_Languages, "cb_Languages");
        this.cb_Languages.Name = "cb_Languages";
        this.cb_Languages.SelectedIndexChanged += new System.EventHandler(this.cb_Languages_SelectedIndexChanged);
        resources.ApplyResources(this.lbl_Language, "lbl_Language");
        this.lbl_Language.BackColor = System.Drawing.Color.Transparent;
        this.lbl_Language.Name = "lbl_Language";
        resources.ApplyResources(this.lb_Samples, "lb_Samples");
        this.lb_Samples.Name = "lb_Samples";
        this.lb_Samples.SelectedIndexChanged += new System.EventHandler(this.lb_Samples_SelectedIndexChanged);
        this.lb_Samples.DoubleClick += new System.EventHandler(this.lb_Samples_DoubleClick);
        resources.ApplyResources(this.btn_Close, "btn_Close");
        this.btn_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btn_Close.ForeColor = System.Drawing.SystemColors.ControlText;
        this.btn_Close.Name = "btn_Close";
        this.btn_Close.Click += new System.EventHandler(this.CloseClick);
        this.panel2.BackColor = System.Drawing.Color.Transparent;
        this.panel2.Controls.Add(this.lbl_DevCenterLink);
        this.panel2.Controls.Add(this.lbl_DevCenter);
        this.panel2.Controls.Add(this.label6);
        resources.ApplyResources(this.panel2, "panel2");
        this.panel2.Name = "panel2";
        resources.ApplyResources(this.lbl_DevCenterLink, "lbl_DevCenterLink");
        this.lbl_DevCenterLink.Name = "lbl_DevCenterLink";
        this.lbl_DevCenterLink.TabStop = true;
        this.lbl_DevCenterLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbl_DevCenterLink_LinkClicked);
        this.lbl_DevCenter.BackColor = System.Drawing.Color.Transparent;
        resources.ApplyResources(this.lbl_DevCenter, "lbl_DevCenter");
        this.lbl_DevCenter.Name = "lbl_DevCenter";
        resources.ApplyResources(this.label6, "label6");
        this.label6.BackColor = System.Drawing.Color.Transparent;
        this.label6.Name = "label6";
        resources.ApplyResources(this, "$this");
        this.CancelButton = this.btn_Close;
        this.ControlBox = false;
        this.Controls.Add(this.panel1);
        this.Controls.Add(this.pnl_Top);
        this.ForeColor = System.Drawing.Color.Black;
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "WelcomeProductInfoForm";
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        this.panel1.ResumeLayout(false);
        this.panel1.PerformLayout();
        ((System.ComponentModel.ISupportInitialize) (this.pb_Wiki)).EndInit();
        this.pnl_Video.ResumeLayout(false);
        this.pnl_Video.PerformLayout();
        this.panel2.ResumeLayout(false);
        this.panel2.PerformLayout();
        this.ResumeLayout(false);
    }

    /// <summary>
    /// The designer container is disposed only if one was created, and then Form disposes its child
    /// controls.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if ((disposing) && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Fills every resource-loaded control with product data, so it must run after
    /// InitializeComponent.
    /// </summary>
    private void InitializeView(Product product, int scale) {
        fWelcomeProduct = product;

        // The panel height comes from the scale-1 logo, while the stretched background uses the
        // logo at the requested scale.
        pnl_Top.Height = product.GetLogo(1).Height;
        pnl_Top.BackgroundImage = product.GetLogo(scale);
        pnl_Top.BackgroundImageLayout = ImageLayout.Stretch;
        Text = Captions.Stripped(product.GetName());

        if (product.GetVideo() != null) {
            lbl_NoVideo.Visible = false;
            // Widens the link to the whole label text, so any part of the label is clickable.
            lbl_VideoLink.LinkArea = new LinkArea(0, lbl_VideoLink.Text.Length);
        }
        else {
            // With no video, the link is hidden and the describing labels are greyed out, leaving
            // lbl_NoVideo visible.
            lbl_VideoLink.Visible = false;
            lbl_Video0.Enabled = false;
            lbl_Video.Enabled = false;
            lbl_Video2.Enabled = false;
        }

        if (product.GetDocs() != null) {
            var s = product.GetDocs();
            var pos = s.IndexOf('/', 10);
            if (pos > 0) {
                s = s.Substring(0, pos);
            }
            lbl_DevCenterLink.Text = s;
        }
        else {
            lbl_DevCenterLink.Text = "http://docs.vendor.example";
        }
        // The link area is set after the text changes, because its length depends on the new text.
        lbl_DevCenterLink.LinkArea = new LinkArea(0, lbl_DevCenterLink.Text.Length);

        // Resource texts carry a %PRODUCT% placeholder, which gets the full name. The window
        // caption uses the stripped name instead.
        lbl_Samples.Text = lbl_Samples.Text.Replace("%PRODUCT%", product.GetName());
        lbl_Video.Text = lbl_Video.Text.Replace("%PRODUCT%", product.GetName());
        lbl_DevCenter.Text = lbl_DevCenter.Text.Replace("%PRODUCT%", product.GetName());

        // These are lifted nullable-bool operators. If Instance is null, every operand is null,
        // and ?? turns the result into false, so no sample lookup happens.
        if ((IdeServices.Instance?.IdeSupportsDotNet |
             IdeServices.Instance?.IdeSupportsCocoa |
             IdeServices.Instance?.IdeSupportsJava |
             IdeServices.Instance?.IdeSupportsIsland |
             IdeServices.Instance?.IdeSupportsJavaScript) ?? false) {
            RegistryKey dotNetKey = (IdeServices.Instance?.IdeSupportsDotNet ?? false) ?
                product.GetRegistryKey().OpenSubKey(@"Samples for .NET") : null;
            RegistryKey javaKey = (IdeServices.Instance?.IdeSupportsJava ?? false) ?
                product.GetRegistryKey().OpenSubKey(@"Samples for Java") : null;
            RegistryKey cocoaKey = (IdeServices.Instance?.IdeSupportsCocoa ?? false) ?
                product.GetRegistryKey().OpenSubKey(@"Samples for Cocoa") : null;
            RegistryKey islandKey = (IdeServices.Instance?.IdeSupportsIsland ?? false) ?
                product.GetRegistryKey().OpenSubKey(@"Samples for Island") : null;
            // Cross-platform samples are looked up only when .NET, Cocoa, Java and Island are all
            // supported. JavaScript support is not required.
            RegistryKey crossPlatformKey = ((IdeServices.Instance?.IdeSupportsDotNet &
                                 IdeServices.Instance?.IdeSupportsCocoa &
                                 IdeServices.Instance?.IdeSupportsJava &
                                 IdeServices.Instance?.IdeSupportsIsland) ?? false) ?
                product.GetRegistryKey().OpenSubKey(@"Samples for Cross-Platform") : null;
            RegistryKey javaScriptKey = (IdeServices.Instance?.IdeSupportsJavaScript ?? false) ?
                product.GetRegistryKey().OpenSubKey(@"Samples for JavaScript") : null;
            if ((dotNetKey != null) || (javaKey != null) || (cocoaKey != null) || (islandKey != null) || (crossPlatformKey != null) || (javaScriptKey != null)) {
                var dotNetFolder = dotNetKey?.GetValue(@"Folder") as string;
                var javaFolder = javaKey?.GetValue(@"Folder") as string;
                var cocoaFolder = cocoaKey?.GetValue(@"Folder") as string;
                var islandFolder = islandKey?.GetValue(@"Folder") as string;
                var crossPlatformFolder = crossPlatformKey?.GetValue(@"Folder") as string;
                var javaScriptFolder = javaScriptKey?.GetValue(@"Folder") as string;

                // Counts the platforms whose registered folder exists on disk. Any missing folder
                // is nulled, so later checks need only test for null.
                var levelCount = 0;
                if ((dotNetFolder != null) && (Directory.Exists(dotNetFolder))) {
                    levelCount++;
                }
                else {
                    dotNetFolder = null;
                }
                if ((javaFolder != null) && (Directory.Exists(javaFolder))) {
                    levelCount++;
                }
                else {
                    javaFolder = null;
                }
                if ((cocoaFolder != null) && (Directory.Exists(cocoaFolder))) {
                    levelCount++;
                }
                else {
                    cocoaFolder = null;
                }
                if ((islandFolder != null) && (Directory.Exists(islandFolder))) {
                    levelCount++;
                }
                else {
                    islandFolder = null;
                }
                if ((crossPlatformFolder != null) && (Directory.Exists(crossPlatformFolder))) {
                    levelCount++;
                }
                else {
                    crossPlatformFolder = null;
                }
                if ((javaScriptFolder != null) && (Directory.Exists(javaScriptFolder))) {
                    levelCount++;
                }
                else {
                    javaScriptFolder = null;
                }

                fTwoLevels = levelCount >= 2;
                if (fTwoLevels) {
                    lbl_Language.Text = Captions.Platform() + ":";
                    // Lists the platforms in a fixed order: .NET, Cocoa, Java, Island,
                    // Cross-Platform, JavaScript.
                    cb_Languages.Items.Clear();
                    if ((dotNetFolder != null) && (Directory.Exists(dotNetFolder))) {
                        cb_Languages.Items.Add(".NET");
                    }
                    if ((cocoaFolder != null) && (Directory.Exists(cocoaFolder))) {
                        cb_Languages.Items.Add("Cocoa");
                    }
                    if ((javaFolder != null) && (Directory.Exists(javaFolder))) {
                        cb_Languages.Items.Add("Java");
                    }
                    if ((islandFolder != null) && (Directory.Exists(islandFolder))) {
                        cb_Languages.Items.Add("Island");
                    }
                    if ((crossPlatformFolder != null) && (Directory.Exists(crossPlatformFolder))) {
                        cb_Languages.Items.Add("Cross-Platform");
                    }
                    if ((javaScriptFolder != null) && (Directory.Exists(javaScriptFolder))) {
                        cb_Languages.Items.Add("JavaScript");
                    }
                    // Changing the index from -1 to 0 raises SelectedIndexChanged, which calls
                    // FillLevelTwo for the first platform in the list.
                    cb_Languages.SelectedIndex = 0;
                }
                else {
                    // Here at most one folder survived, so the chain picks that one platform.
                    // Registry subkey names are case-insensitive, and FillLevelTwo compares
                    // lowercased names, so the casing of "javaScript" does not matter.
                    if (dotNetFolder != null) {
                        this.FillLevelTwo(".NET");
                    }
                    else if (javaFolder != null) {
                        this.FillLevelTwo("Java");
                    }
                    else if (cocoaFolder != null) {
                        this.FillLevelTwo("Cocoa");
                    }
                    else if (islandFolder != null) {
                        this.FillLevelTwo("Island");
                    }
                    else if (crossPlatformFolder != null) {
                        this.FillLevelTwo("Cross-Platform");
                    }
                    else if (javaScriptFolder != null) {
                        this.FillLevelTwo("javaScript");
                    }
                }
            }
        }
        // The using declaration disposes delphiKey at the end of this block. If no registry subkey
        // matches "[No Samples]", FillLevelTwo takes its else branch and disables the picker.
        if (IdeServices.Instance?.IdeSupportsDelphiWin32 ?? false) {
            using RegistryKey delphiKey = product.GetRegistryKey().OpenSubKey(@"Samples for Delphi");
            if (delphiKey != null) {
                this.FillLevelTwo("Delphi");
            }
            else {
                this.FillLevelTwo("[No Samples]");
            }
        }

        // In single-level mode the second combo box is hidden, and the sample list moves up and
        // grows into the freed space.
        if (!fTwoLevels) {
            lbl_Language2.Visible = false;
            cb_Languages2.Visible = false;
            lb_Samples.Top = 111;
            lb_Samples.Height = 304;
        }

        // The button stays disabled until lb_Samples_SelectedIndexChanged sees a selection.
        btn_OpenSample.Enabled = false;
    }

    /// <summary>
    /// Fills the group combo box for one platform: cb_Languages2 in two-level mode, otherwise
    /// cb_Languages. It reads Folder, Structure and Default from "Samples for &lt;platform&gt;".
    /// Selecting an item raises that combo box's handler, which calls FillLevelThree.
    /// </summary>
    private void FillLevelTwo(string aPlatformName) {
        RegistryKey key = fWelcomeProduct.GetRegistryKey().OpenSubKey(@"Samples for " + aPlatformName);
        // s is non-null only if the key exists, which justifies the key! below.
        var s = key?.GetValue(@"Folder") as string;

        Label label = fTwoLevels ? lbl_Language2 : lbl_Language;
        ComboBox cb = fTwoLevels ? cb_Languages2 : cb_Languages;
        // Clearing the items resets SelectedIndex to -1, and the handlers ignore that index.
        cb.Items.Clear();
        if ((s != null) && (Directory.Exists(s))) {
            // A missing Structure value gives null, which matches neither named layout and falls
            // through to the last branch, which adds one platform entry.
            string structure = (string) (key!.GetValue(@"Structure"));
            string def = (string) (key.GetValue(@"Default"));
            if ((String.Equals(structure, @"By Language")) || (String.Equals(structure, @"By Category"))) {
                if (structure == @"By Language") {
                    label.Text = Captions.Language() + ":";
                }
                else {
                    label.Text = Captions.Category() + ":";
                }
                // Each subfolder becomes a group unless an earlier branch matches it. Branches are
                // tried in order, and the empty ones skip the folder. Names are lowercased first,
                // so for example "BranoMex C#" matches "branomex c#".
                string[] ar = Directory.GetDirectories(s);
                foreach (string sub in ar) {
                    string name = Path.GetFileName(sub).ToLower();
                    if (name.Equals(@"server")) {
                        // ignore the server folder
                    }
                    else if (((aPlatformName?.ToLower() == @"java")) && ((name.Equals(@"java"))) && (IdeServices.Instance.IdeSupportsJavaLanguage == false)) {
                        // e.g. not for Java
                    }
                    else if (((aPlatformName?.ToLower() == @"java")) && ((name.Equals(@"oxygene") || name.Equals("branomex oxygene"))) && (IdeServices.Instance.IdeSupportsOxygeneCooper == false)) {
                        // e.g. not for Oxygene for Java
                    }
                    else if (((aPlatformName?.ToLower() == @"java")) && ((name.Equals(@"branomex c#"))) && (IdeServices.Instance.IdeSupportsHydrogeneCooper == false)) {
                        // e.g. not Hydrogene for Java
                    }
                    else if (((aPlatformName?.ToLower() == @".net")) && ((name.Equals(@"oxygene") || name.Equals("branomex oxygene"))) && (IdeServices.Instance.IdeSupportsOxygeneEchoes == false)) {
                        // e.g. not for Oxygene for Echoes
                    }
                    else if (((aPlatformName?.ToLower() == @".net")) && ((name.Equals(@"branomex c#"))) && (IdeServices.Instance.IdeSupportsHydrogeneEchoes == false)) {
                        // e.g. not Hydrogene for Echoes
                    }
                    else if (((aPlatformName?.ToLower() == @".net")) && ((name.Equals(@"c#") || name.Equals("visual c#"))) && (IdeServices.Instance.IdeSupportsVisualCSharp == false)) {
                        // e.g. not C# for Echoes
                    }
                    else if (((aPlatformName?.ToLower() == @".net")) && ((name.Equals(@"vb") || name.Equals("visual basic"))) && (IdeServices.Instance.IdeSupportsVisualBasic == false)) {
                        // e.g. not for Visual Basic for .NET
                    }
                    else if (((aPlatformName?.ToLower() == @".net")) && ((name.Equals(@"java")))) {
                        // never Java for .NET
                    }
                    else if (((aPlatformName?.ToLower() == @"cocoa")) && ((name.Equals(@"oxygene") || name.Equals("branomex oxygene"))) && (IdeServices.Instance.IdeSupportsOxygeneNougat == false)) {
                        // e.g. not for Oxygene for Nougat
                    }
                    else if (((aPlatformName?.ToLower() == @"cocoa")) && ((name.Equals(@"branomex c#"))) && (IdeServices.Instance.IdeSupportsHydrogeneNougat == false)) {
                        // e.g. not Hydrogene for Nougat
                    }
                    else if (((aPlatformName?.ToLower() == @"javascript")) && ((name.Equals(@"javascrript"))) && (IdeServices.Instance.IdeSupportsJavaScript == false)) {
                        // e.g. not for JavaScript
                    }
                    else if ((aPlatformName?.ToLower() != @"java") && (aPlatformName?.ToLower() != @".net") &&
                             (aPlatformName?.ToLower() != @"cocoa") && (aPlatformName?.ToLower() != @"island") &&
                             (aPlatformName?.ToLower() != @"cross-platform") && (aPlatformName?.ToLower() != @"javascript")) {
                        // other platforms list no subfolders
                    }
                    else {
                        // Reached only for one of the six known platforms whose folder passed
                        // every filter above.
                        cb.Items.Add(new SampleFolder(sub));
                    }
                }
            }
            else if (String.Equals(structure, @"Flat")) {
                // A flat layout yields a single entry for the whole folder, shown under the
                // platform name.
                cb.Items.Add(new SampleFolder(s, aPlatformName));
                label.Text = Captions.Language() + ":";
            }
            else {
                cb.Items.Add(new SampleFolder(s, Captions.Localized(aPlatformName)));
                label.Text = Captions.Platform() + ":";
            }

            // Selects the item whose text equals the registry Default. If no item matches, or
            // there is no Default, it selects the first item, so a non-empty list always ends up
            // with a selection.
            if (cb.Items.Count > 0) {
                if (def != null) {
                    for (int i = 0, loopTo = cb.Items.Count - 1; i <= loopTo; i++) {
                        if (cb.Items[i].ToString() == def) {
                            cb.SelectedIndex = i;
                            break;
                        }
                    }

                    if (cb.SelectedIndex == -1) {
                        cb.SelectedIndex = 0;
                    }
                }
                else {
                    cb.SelectedIndex = 0;
                }
            }
            cb.Enabled = true;
            lb_Samples.Enabled = true;
        }
        else {
            // When the registry key or folder is missing, the label is blanked and both pickers
            // are disabled.
            label.Text = "";
            cb.Enabled = false;
            lb_Samples.Enabled = false;
        }
        // A combo box with a single choice stays selected but is locked, because there is nothing
        // else to choose.
        if (cb.Items.Count <= 1) {
            cb.Enabled = false;
        }
        btn_OpenSample.Enabled = false;
    }

    /// <summary>
    /// Lists each sample subfolder of the chosen group, skipping "_old" and any sample whose
    /// MinVersion is above the IDE version.
    /// </summary>
    private void FillLevelThree(SampleFolder aFolder) {
        string[] ar = Directory.GetDirectories(aFolder.Folder);
        lb_Samples.Items.Clear();
        foreach (string sub in ar) {
            if (Path.GetFileName(sub).ToLower() != @"_old") {
                SampleFolder sampleFolder = new SampleFolder(sub);
                if (sampleFolder.MinVersion <= IdeServices.Instance.IdeVersion)
                    lb_Samples.Items.Add(sampleFolder);
            }
        }

        // An "oxygene" group is still listed when the IDE lacks Oxygene, but the list is disabled.
        // The double-click handler and the selection handler both refuse to act on it.
        if ((Path.GetFileName(aFolder.Folder).ToLower() == @"oxygene") && (IdeServices.Instance.IdeSupportsOxygene == false)) {
            // disable the last-level ListBox
            lb_Samples.Enabled = false;
        }
        else {
            lb_Samples.Enabled = true;
        }
    }

    /// <summary>
    /// Closing through this button returns Cancel, which differs from the Abort that opening a
    /// sample returns.
    /// </summary>
    private void CloseClick(object sender, EventArgs e) {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    /// <summary>
    /// fTwoLevels decides whether the selected item is a platform string or a SampleFolder. A cast
    /// of the wrong kind would throw.
    /// </summary>
    private void cb_Languages_SelectedIndexChanged(object sender, EventArgs e) {
        if (fTwoLevels) {
            if (cb_Languages.SelectedIndex > -1) {
                string s = (string) cb_Languages.SelectedItem;
                this.FillLevelTwo(s);
            }
        }
        else {
            if (cb_Languages.SelectedIndex > -1) {
                SampleFolder folder = (SampleFolder) cb_Languages.SelectedItem;
                this.FillLevelThree(folder);
            }
        }
    }

    /// <summary>
    /// Shared by a double-click and btn_OpenSample. It does nothing when the list is disabled or
    /// has no selection.
    /// </summary>
    private void lb_Samples_DoubleClick(object sender, EventArgs e) {
        if (lb_Samples.Enabled == false)
            return;
        if (lb_Samples.SelectedIndex >= 0) {
            IdeServices.Instance.SampleFolderToLaunch = ((SampleFolder) (lb_Samples.SelectedItem)).Folder;
            // Abort marks that a sample was chosen and its folder was stored in
            // SampleFolderToLaunch.
            DialogResult = DialogResult.Abort;
            Close();
        }
    }

    private void lb_Samples_SelectedIndexChanged(object sender, EventArgs e) {
        // Enabled only when the list is usable and one sample is selected.
        btn_OpenSample.Enabled = ((lb_Samples.Enabled) && (lb_Samples.SelectedIndex >= 0));
    }

    private void lbl_VideoLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
        // With UseShellExecute set to true, the shell opens the video address with its default
        // handler instead of treating it as an executable.
        var processInfo = new ProcessStartInfo {
            UseShellExecute = true,
            FileName = fWelcomeProduct.GetVideo()
        };
        Process.Start(processInfo);
    }

    private void lbl_DevCenterLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
        var processInfo = new ProcessStartInfo {
            UseShellExecute = true,
            FileName = fWelcomeProduct.GetDocs() ?? "https://docs.vendor.example"
        };
        Process.Start(processInfo);
    }

    private void pb_Wiki_Click(object sender, EventArgs e) {
        // Passes null for the event arguments, which the docs handler does not read.
        this.lbl_DevCenterLink_LinkClicked(sender, null);
    }

    /// <summary>
    /// Shows the samples of the chosen group. This handler is reached in two-level mode and through
    /// Delphi's FillLevelTwo call.
    /// </summary>
    private void cb_Languages2_SelectedIndexChanged(object sender, EventArgs e) {
        if (cb_Languages2.SelectedIndex > -1) {
            SampleFolder folder = (SampleFolder) cb_Languages2.SelectedItem;
            this.FillLevelThree(folder);
        }
    }

    private System.ComponentModel.Container components = null;

    public WelcomeProductInfoForm(Product product, int scale) {
        InitializeComponent();
        InitializeView(product, scale);
        // The base is a 6x13 font size that Windows Forms uses to rescale the form for the current
        // font.
        AutoScaleDimensions = new (6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
    }
}
