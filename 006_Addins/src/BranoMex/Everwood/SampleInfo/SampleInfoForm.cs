/*
 * Shows an HTML file in a resizable, always-on-top window that hosts a web browser control above a
 * checkbox.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AxSHDocVw;

namespace BranoMex.Everwood.SampleInfo
{
  public class SampleInfoForm : System.Windows.Forms.Form
  {
   private System.Windows.Forms.CheckBox cb_DontShowAgain;
   private System.ComponentModel.Container components = null;

   public SampleInfoForm(string aFilename)
   {
    InitializeComponent();

    // The browser is built here, after InitializeComponent. BeginInit and EndInit bracket its
    // layout setup, and anchoring on all four sides makes it grow with the form.
    AxSHDocVw.AxWebBrowser tViewer = new AxSHDocVw.AxWebBrowser();
    tViewer.BeginInit();
    tViewer.Location = new System.Drawing.Point(5, 5);
    tViewer.Size = new Size(438, 346);
    tViewer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right;
    Controls.Add(tViewer);
    tViewer.EndInit();

    tViewer.RegisterAsBrowser = true; 
    tViewer.RegisterAsDropTarget = true;
    tViewer.Silent = false;
    // The same null reference is passed for all four optional Navigate arguments.
    Object tOmittedValue = null;
    tViewer.Navigate(aFilename, ref tOmittedValue, ref tOmittedValue, ref tOmittedValue, ref tOmittedValue);
    // Both extensions are stripped, so Demo.sample.html gives the title Demo - Everwood Viewer.
    Text = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(aFilename)) + " - Everwood Viewer";
   }


   private void WebBrowser_BeforeNavigate2(object aSender, AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event e)
   {
    //show a URL in a messagebox before it is to be opened
    MessageBox.Show(e.uRL.ToString());
    e.cancel = false;
   }

   protected override void Dispose( bool disposing )
   {
    if(disposing && components != null)
     components.Dispose();
    base.Dispose( disposing );
   }

   private void InitializeComponent()
   {
    System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SampleInfoForm));
    this.cb_DontShowAgain = new System.Windows.Forms.CheckBox();
    this.SuspendLayout();
    // 
    // cb_DontShowAgain
    // 
    this.cb_DontShowAgain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
    this.cb_DontShowAgain.Location = new System.Drawing.Point(5, 351);
    this.cb_DontShowAgain.Name = "cb_DontShowAgain";
    this.cb_DontShowAgain.Size = new System.Drawing.Size(144, 24);
    this.cb_DontShowAgain.TabIndex = 0;
    this.cb_DontShowAgain.Text = "Don\'t show this again";
    // 
    // SampleInfoForm
    // 
    this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    this.ClientSize = new System.Drawing.Size(448, 373);
    this.Controls.Add(this.cb_DontShowAgain);
    this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
    this.MinimizeBox = false;
    this.Name = "SampleInfoForm";
    this.ShowInTaskbar = false;
    this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
    this.Text = "SampleInfoForm";
    this.TopMost = true;
    this.ResumeLayout(false);

   }

  }
}
