namespace BranoMex.Everwood
{
  partial class WelcomeProductInfoForm
  {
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
    private System.Windows.Forms.PictureBox pb_Wiki;
    private System.ComponentModel.Container components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WelcomeProductInfoForm));
      this.pnl_Top = new System.Windows.Forms.Panel();
      this.panel1 = new System.Windows.Forms.Panel();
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
      ((System.ComponentModel.ISupportInitialize)(this.pb_Wiki)).BeginInit();
      this.pnl_Video.SuspendLayout();
      this.panel2.SuspendLayout();
      this.SuspendLayout();
      // 
      // pnl_Top
      // 
      resources.ApplyResources(this.pnl_Top, "pnl_Top");
      this.pnl_Top.Name = "pnl_Top";
      this.pnl_Top.Click += new System.EventHandler(this.CloseBox_Click);
      // 
      // panel1
      // 
      resources.ApplyResources(this.panel1, "panel1");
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
      this.panel1.Click += new System.EventHandler(this.CloseBox_Click);
      // 
      // pb_Wiki
      // 
      this.pb_Wiki.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.pb_Wiki, "pb_Wiki");
      this.pb_Wiki.Cursor = System.Windows.Forms.Cursors.Hand;
      this.pb_Wiki.Name = "pb_Wiki";
      this.pb_Wiki.TabStop = false;
      this.pb_Wiki.Click += new System.EventHandler(this.pb_Wiki_Click);
      // 
      // pnl_Video
      // 
      this.pnl_Video.BackColor = System.Drawing.Color.Transparent;
      this.pnl_Video.Controls.Add(this.lbl_NoVideo);
      this.pnl_Video.Controls.Add(this.lbl_VideoLink);
      this.pnl_Video.Controls.Add(this.lbl_Video2);
      this.pnl_Video.Controls.Add(this.lbl_Video);
      this.pnl_Video.Controls.Add(this.lbl_Video0);
      resources.ApplyResources(this.pnl_Video, "pnl_Video");
      this.pnl_Video.Name = "pnl_Video";
      // 
      // lbl_NoVideo
      // 
      resources.ApplyResources(this.lbl_NoVideo, "lbl_NoVideo");
      this.lbl_NoVideo.Name = "lbl_NoVideo";
      // 
      // lbl_VideoLink
      // 
      resources.ApplyResources(this.lbl_VideoLink, "lbl_VideoLink");
      this.lbl_VideoLink.Name = "lbl_VideoLink";
      this.lbl_VideoLink.TabStop = true;
      this.lbl_VideoLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbl_VideoLink_LinkClicked);
      // 
      // lbl_Video2
      // 
      this.lbl_Video2.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.lbl_Video2, "lbl_Video2");
      this.lbl_Video2.Name = "lbl_Video2";
      // 
      // lbl_Video
      // 
      this.lbl_Video.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.lbl_Video, "lbl_Video");
      this.lbl_Video.Name = "lbl_Video";
      // 
      // lbl_Video0
      // 
      resources.ApplyResources(this.lbl_Video0, "lbl_Video0");
      this.lbl_Video0.BackColor = System.Drawing.Color.Transparent;
      this.lbl_Video0.Name = "lbl_Video0";
      // 
      // btn_OpenSample
      // 
      resources.ApplyResources(this.btn_OpenSample, "btn_OpenSample");
      this.btn_OpenSample.ForeColor = System.Drawing.SystemColors.ControlText;
      this.btn_OpenSample.Name = "btn_OpenSample";
      this.btn_OpenSample.Click += new System.EventHandler(this.lb_Samples_DoubleClick);
      // 
      // lbl_Samples
      // 
      this.lbl_Samples.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.lbl_Samples, "lbl_Samples");
      this.lbl_Samples.Name = "lbl_Samples";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.BackColor = System.Drawing.Color.Transparent;
      this.label2.Name = "label2";
      // 
      // cb_Languages
      // 
      this.cb_Languages.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.cb_Languages, "cb_Languages");
      this.cb_Languages.Name = "cb_Languages";
      this.cb_Languages.SelectedIndexChanged += new System.EventHandler(this.cb_Languages_SelectedIndexChanged);
      // 
      // lbl_Language
      // 
      resources.ApplyResources(this.lbl_Language, "lbl_Language");
      this.lbl_Language.BackColor = System.Drawing.Color.Transparent;
      this.lbl_Language.Name = "lbl_Language";
      // 
      // lb_Samples
      // 
      resources.ApplyResources(this.lb_Samples, "lb_Samples");
      this.lb_Samples.Name = "lb_Samples";
      this.lb_Samples.SelectedIndexChanged += new System.EventHandler(this.lb_Samples_SelectedIndexChanged);
      this.lb_Samples.DoubleClick += new System.EventHandler(this.lb_Samples_DoubleClick);
      // 
      // btn_Close
      // 
      resources.ApplyResources(this.btn_Close, "btn_Close");
      this.btn_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btn_Close.ForeColor = System.Drawing.SystemColors.ControlText;
      this.btn_Close.Name = "btn_Close";
      this.btn_Close.Click += new System.EventHandler(this.CloseBox_Click);
      // 
      // panel2
      // 
      this.panel2.BackColor = System.Drawing.Color.Transparent;
      this.panel2.Controls.Add(this.lbl_DevCenterLink);
      this.panel2.Controls.Add(this.lbl_DevCenter);
      this.panel2.Controls.Add(this.label6);
      resources.ApplyResources(this.panel2, "panel2");
      this.panel2.Name = "panel2";
      // 
      // lbl_DevCenterLink
      // 
      resources.ApplyResources(this.lbl_DevCenterLink, "lbl_DevCenterLink");
      this.lbl_DevCenterLink.Name = "lbl_DevCenterLink";
      this.lbl_DevCenterLink.TabStop = true;
      this.lbl_DevCenterLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbl_DevCenterLink_LinkClicked);
      // 
      // lbl_DevCenter
      // 
      this.lbl_DevCenter.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.lbl_DevCenter, "lbl_DevCenter");
      this.lbl_DevCenter.Name = "lbl_DevCenter";
      // 
      // label6
      // 
      resources.ApplyResources(this.label6, "label6");
      this.label6.BackColor = System.Drawing.Color.Transparent;
      this.label6.Name = "label6";
      // 
      // WelcomeProductInfoForm
      // 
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
      ((System.ComponentModel.ISupportInitialize)(this.pb_Wiki)).EndInit();
      this.pnl_Video.ResumeLayout(false);
      this.pnl_Video.PerformLayout();
      this.panel2.ResumeLayout(false);
      this.panel2.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
