/*
 * Shows a welcome dialog for one product. The constructor builds the designer layout, then fills
 * texts, the banner and the sample type combo from the WelcomeProduct and its registry subkeys.
 * Choosing a combo entry lists that folder's subfolders. Double-clicking a sample, or pressing
 * Open Sample, asks the IDE services to open it as a solution and closes the form with Abort when
 * that succeeds. Clicks on the Close button, the top panel or the main panel close it with Cancel,
 * and the link labels open URLs through the shell.
 */
namespace BranoMex.Everwood.Welcome
{
	#region Using directives

	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;

	using System.Windows.Forms;

	#endregion

	internal class WelcomeProductInfoForm : System.Windows.Forms.Form
	{
		#region IDE Controls...

		private System.Windows.Forms.Panel pnl_Top;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btn_Close;
		private System.Windows.Forms.Label lbl_Language;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lbl_Samples;
		private System.Windows.Forms.ListBox lb_Samples;
		private System.Windows.Forms.ComboBox cb_Languages;
		private System.Windows.Forms.Button btn_OpenSample;
		private System.Windows.Forms.Panel pnl_Video;
		private System.Windows.Forms.Label lbl_Video;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.LinkLabel lbl_VideoLink;
		private System.Windows.Forms.Label lbl_NoVideo;
		private System.Windows.Forms.Label lbl_Video2;
		private System.Windows.Forms.Label lbl_DevCenter;
		private System.Windows.Forms.LinkLabel lbl_DevCenterLink;
		private System.Windows.Forms.Label lbl_Video0;

		#endregion

		/// <summary>
		/// Kept so that the video link handler can read VideoUrl after setup.
		/// </summary>
		WelcomeProduct fWelcomeProduct;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		internal WelcomeProductInfoForm( WelcomeProduct aWelcomeProduct )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must follow InitializeComponent, because it writes to the controls created there.
			InitializeView( aWelcomeProduct );
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(WelcomeProductInfoForm));
			this.pnl_Top = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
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
			this.pnl_Video.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnl_Top
			// 
			this.pnl_Top.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnl_Top.Location = new System.Drawing.Point(0, 0);
			this.pnl_Top.Name = "pnl_Top";
			this.pnl_Top.Size = new System.Drawing.Size(600, 100);
			this.pnl_Top.TabIndex = 0;
			this.pnl_Top.Click += new System.EventHandler(this.CloseClick);
			// 
			// panel1
			// 
			this.panel1.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("panel1.BackgroundImage")));
			this.panel1.Controls.Add(this.pnl_Video);
			this.panel1.Controls.Add(this.btn_OpenSample);
			this.panel1.Controls.Add(this.lbl_Samples);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.cb_Languages);
			this.panel1.Controls.Add(this.lbl_Language);
			this.panel1.Controls.Add(this.lb_Samples);
			this.panel1.Controls.Add(this.btn_Close);
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 100);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(600, 464);
			this.panel1.TabIndex = 2;
			this.panel1.Click += new System.EventHandler(this.CloseClick);
			// 
			// pnl_Video
			// 
			this.pnl_Video.BackColor = System.Drawing.Color.Transparent;
			this.pnl_Video.Controls.Add(this.lbl_NoVideo);
			this.pnl_Video.Controls.Add(this.lbl_VideoLink);
			this.pnl_Video.Controls.Add(this.lbl_Video2);
			this.pnl_Video.Controls.Add(this.lbl_Video);
			this.pnl_Video.Controls.Add(this.lbl_Video0);
			this.pnl_Video.Location = new System.Drawing.Point(296, 0);
			this.pnl_Video.Name = "pnl_Video";
			this.pnl_Video.Size = new System.Drawing.Size(296, 160);
			this.pnl_Video.TabIndex = 9;
			// 
			// lbl_NoVideo
			// 
			this.lbl_NoVideo.AutoSize = true;
			this.lbl_NoVideo.Location = new System.Drawing.Point(8, 128);
			this.lbl_NoVideo.Name = "lbl_NoVideo";
			this.lbl_NoVideo.Size = new System.Drawing.Size(181, 19);
			this.lbl_NoVideo.TabIndex = 12;
			this.lbl_NoVideo.Text = "(Sorry, video is not available yet)";
			// 
			// lbl_VideoLink
			// 
			this.lbl_VideoLink.AutoSize = true;
			this.lbl_VideoLink.Location = new System.Drawing.Point(8, 128);
			this.lbl_VideoLink.Name = "lbl_VideoLink";
			this.lbl_VideoLink.Size = new System.Drawing.Size(108, 19);
			this.lbl_VideoLink.TabIndex = 11;
			this.lbl_VideoLink.TabStop = true;
			this.lbl_VideoLink.Text = "Click here to watch";
			this.lbl_VideoLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbl_VideoLink_LinkClicked);
			// 
			// lbl_Video2
			// 
			this.lbl_Video2.BackColor = System.Drawing.Color.Transparent;
			this.lbl_Video2.Location = new System.Drawing.Point(8, 88);
			this.lbl_Video2.Name = "lbl_Video2";
			this.lbl_Video2.Size = new System.Drawing.Size(272, 40);
			this.lbl_Video2.TabIndex = 10;
			this.lbl_Video2.Text = "As the video plays, you can follow along the steps yourself, right here in the ID" +
				"E.";
			// 
			// lbl_Video
			// 
			this.lbl_Video.BackColor = System.Drawing.Color.Transparent;
			this.lbl_Video.Location = new System.Drawing.Point(8, 32);
			this.lbl_Video.Name = "lbl_Video";
			this.lbl_Video.Size = new System.Drawing.Size(272, 56);
			this.lbl_Video.TabIndex = 9;
			this.lbl_Video.Text = "Watch a Video on our website that will give you a brief introduction on how to ge" +
				"t started with %PRODUCT%.";
			// 
			// lbl_Video0
			// 
			this.lbl_Video0.AutoSize = true;
			this.lbl_Video0.BackColor = System.Drawing.Color.Transparent;
			this.lbl_Video0.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
			this.lbl_Video0.Location = new System.Drawing.Point(8, 8);
			this.lbl_Video0.Name = "lbl_Video0";
			this.lbl_Video0.Size = new System.Drawing.Size(173, 19);
			this.lbl_Video0.TabIndex = 8;
			this.lbl_Video0.Text = "Watch an Introduction Video";
			// 
			// btn_OpenSample
			// 
			this.btn_OpenSample.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom;
			this.btn_OpenSample.Location = new System.Drawing.Point(192, 433);
			this.btn_OpenSample.Name = "btn_OpenSample";
			this.btn_OpenSample.Size = new System.Drawing.Size(96, 23);
			this.btn_OpenSample.TabIndex = 8;
			this.btn_OpenSample.Text = "&Open Sample";
			this.btn_OpenSample.Click += new System.EventHandler(this.lb_Samples_DoubleClick);
			// 
			// lbl_Samples
			// 
			this.lbl_Samples.BackColor = System.Drawing.Color.Transparent;
			this.lbl_Samples.Location = new System.Drawing.Point(16, 32);
			this.lbl_Samples.Name = "lbl_Samples";
			this.lbl_Samples.Size = new System.Drawing.Size(272, 40);
			this.lbl_Samples.TabIndex = 7;
			this.lbl_Samples.Text = "Select a sample application from the list below to get started with %PRODUCT%";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(16, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(142, 19);
			this.label2.TabIndex = 6;
			this.label2.Text = "Try the Sample Projects";
			// 
			// cb_Languages
			// 
			this.cb_Languages.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_Languages.Location = new System.Drawing.Point(96, 72);
			this.cb_Languages.Name = "cb_Languages";
			this.cb_Languages.Size = new System.Drawing.Size(192, 23);
			this.cb_Languages.TabIndex = 5;
			this.cb_Languages.SelectedIndexChanged += new System.EventHandler(this.cb_Languages_SelectedIndexChanged);
			// 
			// lbl_Language
			// 
			this.lbl_Language.AutoSize = true;
			this.lbl_Language.BackColor = System.Drawing.Color.Transparent;
			this.lbl_Language.Location = new System.Drawing.Point(16, 74);
			this.lbl_Language.Name = "lbl_Language";
			this.lbl_Language.Size = new System.Drawing.Size(77, 19);
			this.lbl_Language.TabIndex = 4;
			this.lbl_Language.Text = "Sample Type:";
			// 
			// lb_Samples
			// 
			this.lb_Samples.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.lb_Samples.ItemHeight = 15;
			this.lb_Samples.Location = new System.Drawing.Point(16, 104);
			this.lb_Samples.Name = "lb_Samples";
			this.lb_Samples.Size = new System.Drawing.Size(272, 319);
			this.lb_Samples.TabIndex = 3;
			this.lb_Samples.DoubleClick += new System.EventHandler(this.lb_Samples_DoubleClick);
			this.lb_Samples.SelectedIndexChanged += new System.EventHandler(this.lb_Samples_SelectedIndexChanged);
			// 
			// btn_Close
			// 
			this.btn_Close.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btn_Close.Location = new System.Drawing.Point(517, 433);
			this.btn_Close.Name = "btn_Close";
			this.btn_Close.TabIndex = 0;
			this.btn_Close.Text = "&Close";
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.Transparent;
			this.panel2.Controls.Add(this.lbl_DevCenterLink);
			this.panel2.Controls.Add(this.lbl_DevCenter);
			this.panel2.Controls.Add(this.label6);
			this.panel2.Location = new System.Drawing.Point(296, 176);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(296, 176);
			this.panel2.TabIndex = 10;
			// 
			// lbl_DevCenterLink
			// 
			this.lbl_DevCenterLink.AutoSize = true;
			this.lbl_DevCenterLink.Location = new System.Drawing.Point(8, 88);
			this.lbl_DevCenterLink.Name = "lbl_DevCenterLink";
			this.lbl_DevCenterLink.Size = new System.Drawing.Size(46, 19);
			this.lbl_DevCenterLink.TabIndex = 10;
			this.lbl_DevCenterLink.TabStop = true;
			this.lbl_DevCenterLink.Text = "%URL%";
			this.lbl_DevCenterLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbl_DevCenterLink_LinkClicked);
			// 
			// lbl_DevCenter
			// 
			this.lbl_DevCenter.BackColor = System.Drawing.Color.Transparent;
			this.lbl_DevCenter.Location = new System.Drawing.Point(8, 32);
			this.lbl_DevCenter.Name = "lbl_DevCenter";
			this.lbl_DevCenter.Size = new System.Drawing.Size(272, 56);
			this.lbl_DevCenter.TabIndex = 9;
			this.lbl_DevCenter.Text = "Visit our Developer Center, for more resources for users of %PRODUCT%, including" +
				" Articles, Videos, FAQs and more...";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.BackColor = System.Drawing.Color.Transparent;
			this.label6.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
			this.label6.Location = new System.Drawing.Point(8, 8);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(188, 19);
			this.label6.TabIndex = 8;
			this.label6.Text = "Find more Developer Resources";
			// 
			// WelcomeProductInfoForm
			// 
			this.AcceptButton = this.btn_OpenSample;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 16);
			this.CancelButton = this.btn_Close;
			this.ClientSize = new System.Drawing.Size(600, 564);
			this.ControlBox = false;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.pnl_Top);
			this.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WelcomeProductInfoForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "WelcomeProductInfoForm";
			this.panel1.ResumeLayout(false);
			this.pnl_Video.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

	
		private void InitializeView( WelcomeProduct aWelcomeProduct )
		{
			fWelcomeProduct = aWelcomeProduct;

			this.pnl_Top.BackgroundImage = aWelcomeProduct.Image;
			this.pnl_Top.Height          = aWelcomeProduct.Image.Height;

			Text = "Welcome to " + aWelcomeProduct.Name;
			// The link and the no-video notice sit at the same spot (8,128), so exactly one of
			// them is left visible. Without a URL, the video texts are also greyed.
			if( aWelcomeProduct.VideoUrl != null )
				lbl_NoVideo.Visible = false;
			else
			{
				lbl_VideoLink.Visible = false;
				lbl_Video0.Enabled = false;
				lbl_Video.Enabled = false;
				lbl_Video2.Enabled = false;
			}
			if( aWelcomeProduct.DevCenterUrl != null )
				lbl_DevCenterLink.Text = aWelcomeProduct.DevCenterUrl;
			else
				lbl_DevCenterLink.Text = "http://devcenter.example";

			// Puts the product name into the %PRODUCT% placeholders of the designer texts.
			lbl_Samples.Text = lbl_Samples.Text.Replace( "%PRODUCT%", aWelcomeProduct.Name );
			lbl_Video.Text = lbl_Video.Text.Replace( "%PRODUCT%", aWelcomeProduct.Name );
			lbl_DevCenter.Text = lbl_DevCenter.Text.Replace( "%PRODUCT%", aWelcomeProduct.Name );

			// Becomes false only when the .NET samples are split into one combo entry per
			// subfolder. It decides how a flat Delphi folder is labelled.
			bool needLanguage = true;
			if ( IdeServices.GlobalIdeServices.SupportsDotNet ) {
				Microsoft.Win32.RegistryKey dotNetKey = aWelcomeProduct.RegistryKey.OpenSubKey( "Samples for .NET" );
				if ( dotNetKey != null ) {
					string folder = (string)dotNetKey.GetValue( "Folder" );
					// A missing Folder value gives null, and Directory.Exists returns false for
					// it, so the key is skipped.
					if ( Directory.Exists( folder ) ) {
						string structure = (string)dotNetKey.GetValue( "Structure" );
						switch ( structure ) {
							case "By Language":
							case "By Category":
								// Substring(3) drops "By ", so "By Category" turns the label into
								// "Category:".
								lbl_Language.Text = structure.Substring( 3 ) + ":";
								string[] folders = Directory.GetDirectories( folder );
								foreach ( string entry in folders ) {
									// The name is lower-cased before the compare, so a subfolder
									// named "Chrome" is also skipped unless ChromeInstalled is
									// true.
									if ( !IdeServices.GlobalIdeServices.ChromeInstalled && Path.GetFileName( entry ).ToLower() == "chrome" ) {
										continue;
									}
									cb_Languages.Items.Add( new FolderInfo( entry ) );
								}
								needLanguage = false;
								break;
							default:
								// Any other Structure value, including a missing one (a null
								// string matches no case), adds the whole folder as a single
								// entry.
								cb_Languages.Items.Add( new FolderInfo( folder, ".NET Samples" ) );
								break;
						}
					}
				}
			}

			if ( IdeServices.GlobalIdeServices.SupportsDelphiWin32 ) {
				Microsoft.Win32.RegistryKey delphiKey = aWelcomeProduct.RegistryKey.OpenSubKey( "Samples for Delphi" );
				if ( delphiKey != null ) {
					string folder = (string)delphiKey.GetValue( "Folder" );
					if ( Directory.Exists( folder ) ) {
						string structure = (string)delphiKey.GetValue( "Structure" );
						switch ( structure ) {
							case "By Category":
								// Only "By Category" splits the Delphi folder; "By Language" falls
								// to the default case.
								lbl_Language.Text = structure.Substring( 3 ) + ":";
								string[] folders = Directory.GetDirectories( folder );
								foreach ( string entry in folders )
									cb_Languages.Items.Add( new FolderInfo( entry ) );
								break;
							default:
								if ( needLanguage ) {
									cb_Languages.Items.Add( new FolderInfo( folder, "Delphi Samples" ) );
								} else {
									// This name marks the flat Delphi entry when the .NET entries
									// are per-subfolder.
									cb_Languages.Items.Add( new FolderInfo( folder, "Delphi for Win32" ) );
								}
								break;
						}
					}
				}
			}
                
			// Setting index 0 raises SelectedIndexChanged, which fills the sample list.
			if ( cb_Languages.Items.Count > 0 )
				cb_Languages.SelectedIndex = 0;
		}

		private void CloseClick(object sender, System.EventArgs e)
		{
		
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void cb_Languages_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if( cb_Languages.SelectedIndex > -1 ) {
				FolderInfo fi = (FolderInfo)cb_Languages.SelectedItem;
				// Each subfolder of the chosen entry becomes one sample; its name is shown.
				string[] folders = Directory.GetDirectories( fi.Folder );
				lb_Samples.Items.Clear();
				foreach( string entry in folders )
					lb_Samples.Items.Add( new FolderInfo( entry ) );
				// A chrome folder chosen as a whole entry still lists its samples, but the list is
				// disabled, so the double-click handler ignores it.
				if ( Path.GetFileName( fi.Folder ).ToLower() == "chrome" && !IdeServices.GlobalIdeServices.ChromeInstalled )
					lb_Samples.Enabled = false;
				else
					lb_Samples.Enabled = true;
			}
		}

		private void lb_Samples_DoubleClick(object sender, System.EventArgs e)
		{
			if ( !lb_Samples.Enabled )
				return;
			// Abort tells the caller that a sample was opened, as opposed to Cancel from the close
			// paths. If the open fails, the dialog stays up.
			if ( lb_Samples.SelectedIndex >= 0 && IdeServices.GlobalIdeServices.OpenSolutionFromFolder( ( (FolderInfo)lb_Samples.SelectedItem ).Folder ) ) {
					this.DialogResult = DialogResult.Abort;
				this.Close();
			}
		}

		private void lb_Samples_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Open Sample needs both an enabled list and a selection.
			btn_OpenSample.Enabled = lb_Samples.Enabled && ( lb_Samples.SelectedIndex >= 0 );
		}

		private void lbl_VideoLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
			info.UseShellExecute = true;
			info.FileName        = fWelcomeProduct.VideoUrl;
			System.Diagnostics.Process.Start( info );		
		}

		private void lbl_DevCenterLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
			info.UseShellExecute = true;
			// Opens the text on the label, which is DevCenterUrl or the built-in address.
			info.FileName        = lbl_DevCenterLink.Text;
			System.Diagnostics.Process.Start( info );		
		}
	}
    
	/// <summary>
	/// Pairs a folder path with a display text. ToString supplies the text that the combo and list
	/// boxes show. The one-argument form uses the folder's last path segment.
	/// </summary>
	internal class FolderInfo
	{
		public FolderInfo(string aFolder)
		{
			Folder = aFolder;
			fDisplayName = Path.GetFileName(Folder);
		}

		public FolderInfo(string aFolder, string aDislayName)
		{
			Folder = aFolder;
			fDisplayName = aDislayName;
		}

		public string Folder;
        
		string fDisplayName;
		public override string ToString()
		{
			return fDisplayName;
		}
	}
}
