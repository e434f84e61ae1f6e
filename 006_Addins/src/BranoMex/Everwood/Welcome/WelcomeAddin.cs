/*
 * Builds a welcome dialog listing products found in the current user's registry, with one
 * clickable image panel per product. PopulateView collects the products named under the Show key
 * for the current IDE. It drops any without an image file or whose installed build was dismissed,
 * and removes any whose Hide For names another product that was found. It then sorts by Order and
 * calls ShowProducts to build the panels. When Close is clicked, or a product info dialog returns
 * Abort, the installed versions are recorded as dismissed if the checkbox is ticked.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

namespace BranoMex.Everwood.Welcome
{
  public class WelcomeForm : System.Windows.Forms.Form
  {
   private System.Windows.Forms.PictureBox pictureBox1;
   private System.Windows.Forms.Button btn_Close;
   private System.Windows.Forms.PictureBox pictureBox2;
   private System.Windows.Forms.Label label1;
   private System.Windows.Forms.Label label2;
   private System.Windows.Forms.Label label3;
   private System.Windows.Forms.Panel pnl_Product1;
   private System.Windows.Forms.Panel pnl_Bottom;
   private System.Windows.Forms.Panel pnl_Top;
   private System.Windows.Forms.CheckBox cb_Dismiss;
   /// <summary>
   /// Required designer variable.
   /// </summary>
   private System.ComponentModel.Container components = null;
   /// <summary>
   /// Products being shown, sorted by Order. Each holds its writable registry key and, after
   /// ShowProducts, its panel.
   /// </summary>
   private ArrayList fProducts;

   public WelcomeForm()
   {
    InitializeComponent();
    PopulateView();
   }

   protected override void Dispose( bool disposing )
   {
    if(disposing && components != null)
     components.Dispose();
    base.Dispose( disposing );
   }

   private void InitializeComponent()
   {
    System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(WelcomeForm));
    this.pictureBox1 = new System.Windows.Forms.PictureBox();
    this.btn_Close = new System.Windows.Forms.Button();
    this.cb_Dismiss = new System.Windows.Forms.CheckBox();
    this.pnl_Bottom = new System.Windows.Forms.Panel();
    this.label3 = new System.Windows.Forms.Label();
    this.pnl_Top = new System.Windows.Forms.Panel();
    this.label2 = new System.Windows.Forms.Label();
    this.label1 = new System.Windows.Forms.Label();
    this.pictureBox2 = new System.Windows.Forms.PictureBox();
    this.pnl_Product1 = new System.Windows.Forms.Panel();
    this.pnl_Bottom.SuspendLayout();
    this.pnl_Top.SuspendLayout();
    this.pnl_Product1.SuspendLayout();
    this.SuspendLayout();
    // 
    // pictureBox1
    // 
    this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
    this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
    this.pictureBox1.Location = new System.Drawing.Point(0, 0);
    this.pictureBox1.Name = "pictureBox1";
    this.pictureBox1.Size = new System.Drawing.Size(128, 103);
    this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
    this.pictureBox1.TabIndex = 0;
    this.pictureBox1.TabStop = false;
    // 
    // btn_Close
    // 
    this.btn_Close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
    this.btn_Close.BackColor = System.Drawing.SystemColors.Control;
    this.btn_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    this.btn_Close.Font = new System.Drawing.Font("Segoe UI", 9F);
    this.btn_Close.Location = new System.Drawing.Point(517, 41);
    this.btn_Close.Name = "btn_Close";
    this.btn_Close.TabIndex = 6;
    this.btn_Close.Text = "&Close";
    this.btn_Close.Click += new System.EventHandler(this.btn_Close_Click);
    // 
    // cb_Dismiss
    // 
    this.cb_Dismiss.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
    this.cb_Dismiss.BackColor = System.Drawing.Color.Transparent;
    this.cb_Dismiss.Cursor = System.Windows.Forms.Cursors.Hand;
    this.cb_Dismiss.Font = new System.Drawing.Font("Segoe UI", 9F);
    this.cb_Dismiss.Location = new System.Drawing.Point(8, 40);
    this.cb_Dismiss.Name = "cb_Dismiss";
    this.cb_Dismiss.Size = new System.Drawing.Size(368, 24);
    this.cb_Dismiss.TabIndex = 7;
    this.cb_Dismiss.Text = "Don\'t show this again (until I install new BranoMex products)";
    // 
    // pnl_Bottom
    // 
    this.pnl_Bottom.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnl_Bottom.BackgroundImage")));
    this.pnl_Bottom.Controls.Add(this.label3);
    this.pnl_Bottom.Controls.Add(this.cb_Dismiss);
    this.pnl_Bottom.Controls.Add(this.btn_Close);
    this.pnl_Bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
    this.pnl_Bottom.Location = new System.Drawing.Point(0, 404);
    this.pnl_Bottom.Name = "pnl_Bottom";
    this.pnl_Bottom.Size = new System.Drawing.Size(600, 72);
    this.pnl_Bottom.TabIndex = 8;
    // 
    // label3
    // 
    this.label3.AutoSize = true;
    this.label3.BackColor = System.Drawing.Color.Transparent;
    this.label3.Font = new System.Drawing.Font("Segoe UI", 9F);
    this.label3.Location = new System.Drawing.Point(8, 8);
    this.label3.Name = "label3";
    this.label3.Size = new System.Drawing.Size(523, 19);
    this.label3.TabIndex = 8;
    this.label3.Text = "Click on any of the products listed above to see more options about getting start" +
     "ed using them.";
    // 
    // pnl_Top
    // 
    this.pnl_Top.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnl_Top.BackgroundImage")));
    this.pnl_Top.Controls.Add(this.label2);
    this.pnl_Top.Controls.Add(this.label1);
    this.pnl_Top.Controls.Add(this.pictureBox1);
    this.pnl_Top.Dock = System.Windows.Forms.DockStyle.Top;
    this.pnl_Top.Location = new System.Drawing.Point(0, 0);
    this.pnl_Top.Name = "pnl_Top";
    this.pnl_Top.Size = new System.Drawing.Size(600, 86);
    this.pnl_Top.TabIndex = 9;
    // 
    // label2
    // 
    this.label2.BackColor = System.Drawing.Color.Transparent;
    this.label2.Font = new System.Drawing.Font("Segoe UI", 9F);
    this.label2.Location = new System.Drawing.Point(128, 48);
    this.label2.Name = "label2";
    this.label2.Size = new System.Drawing.Size(416, 23);
    this.label2.TabIndex = 2;
    this.label2.Text = "Welcome and thank you for choosing BranoMex Software!";
    // 
    // label1
    // 
    this.label1.AutoSize = true;
    this.label1.BackColor = System.Drawing.Color.Transparent;
    this.label1.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
    this.label1.Location = new System.Drawing.Point(128, 16);
    this.label1.Name = "label1";
    this.label1.Size = new System.Drawing.Size(109, 31);
    this.label1.TabIndex = 1;
    this.label1.Text = "Welcome!";
    // 
    // pictureBox2
    // 
    this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
    this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
    this.pictureBox2.Location = new System.Drawing.Point(0, -86);
    this.pictureBox2.Name = "pictureBox2";
    this.pictureBox2.Size = new System.Drawing.Size(128, 103);
    this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
    this.pictureBox2.TabIndex = 10;
    this.pictureBox2.TabStop = false;
    // 
    // pnl_Product1
    // 
    this.pnl_Product1.Controls.Add(this.pictureBox2);
    this.pnl_Product1.Dock = System.Windows.Forms.DockStyle.Top;
    this.pnl_Product1.Location = new System.Drawing.Point(0, 86);
    this.pnl_Product1.Name = "pnl_Product1";
    this.pnl_Product1.Size = new System.Drawing.Size(600, 101);
    this.pnl_Product1.TabIndex = 11;
    // 
    // WelcomeForm
    // 
    this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    this.CancelButton = this.btn_Close;
    this.BackColor = System.Drawing.Color.White;
    this.ClientSize = new System.Drawing.Size(600, 476);
    this.ControlBox = false;
    this.Controls.Add(this.pnl_Bottom);
    this.Controls.Add(this.pnl_Product1);
    this.Controls.Add(this.pnl_Top);
    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
    this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = "WelcomeForm";
    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
    this.Text = "Welcome!";
    this.Load += new System.EventHandler(this.WelcomeForm_Load);
    this.pnl_Bottom.ResumeLayout(false);
    this.pnl_Top.ResumeLayout(false);
    this.pnl_Product1.ResumeLayout(false);
    this.ResumeLayout(false);

   }


   /// <summary>
   /// Shows the dialog only if a product survives filtering. It returns true only when a product
   /// info dialog ended with Abort, because the Close button yields Cancel.
   /// </summary>
   public static bool Execute()
   {
    WelcomeForm tForm = new WelcomeForm();
    if(tForm.HasProducts)
      return tForm.ShowDialog() == DialogResult.OK;
    else
      return false;
   }

   private void WelcomeForm_Load(object sender, System.EventArgs e)
   {

   }

   private void btn_Close_Click(object sender, System.EventArgs e)
   {
    DismissProducts();
   }

   private void PanelClick(object sender, System.EventArgs e)
   {
    for(int i = 0; i < this.fProducts.Count; i++)
    {
      WelcomeProduct tProduct = (WelcomeProduct)this.fProducts[i];
      if(tProduct.Panel == sender)
      {
       WelcomeProductInfoForm tInfoForm = new WelcomeProductInfoForm(tProduct);
       if(tInfoForm.ShowDialog() == System.Windows.Forms.DialogResult.Abort)
       {
        DismissProducts();
        this.DialogResult = System.Windows.Forms.DialogResult.OK;
        Close();
       }
      }
    }
   }


   public bool HasProducts
   {
    get { return fProducts != null && fProducts.Count > 0; }
   }

   private void PopulateView()
   { 
    fProducts = new ArrayList(10);
    // Collects the name of every product key found, shown or not, delimited by semicolons; for
    // example ;A;B; once keys A and B exist.
    string tHiding = ";";
    //Get a list of the visible products...
    RegistryKey tRK = Registry.CurrentUser.OpenSubKey(@"Software\BranoMex\Everwood\Welcome\Show\"+IdeServices.GlobalIdeServices.IdeNameEx);
    if(tRK != null)
    {
      string[] tSubKeys = tRK.GetValueNames();
      for(int i = 0; i < tSubKeys.Length; i++)
      {
       // Opened writable so DismissProducts can later store the dismissed version through this
       // same key.
       RegistryKey tProductRK = Registry.CurrentUser.OpenSubKey(@"Software\BranoMex\Everwood\Welcome\Products\"+tSubKeys[i], true);
       if(tProductRK != null)
       {
        tHiding = tHiding + tSubKeys[i]+";";
        //Now get the rest of the info...
        string tImage = (string)tProductRK.GetValue("Image");
        string tVersion = (string)tProductRK.GetValue("Installed Version");
        string tDismissed = (string)tProductRK.GetValue("Dismissed Version");
        if(File.Exists(tImage) && !VersionDismissed(tVersion, tDismissed))
        {
          WelcomeProduct tProduct = new WelcomeProduct();
          tProduct.Image = new Bitmap(tImage);
          tProduct.Name = (string)tProductRK.GetValue("Display Name");
          if(tProduct.Name == null) tProduct.Name = tSubKeys[i];
          tProduct.HideFor = (string)tProductRK.GetValue("Hide For");
          tProduct.VideoUrl = (string)tProductRK.GetValue("Video URL");
          tProduct.DevCenterUrl = (string)tProductRK.GetValue("DevCenter URL");
          tProduct.Order = int.Parse((string)tProductRK.GetValue("Order"));
          tProduct.InstalledVersion = tVersion;
          tProduct.RegistryKey = tProductRK;
          fProducts.Add(tProduct);
        }
       }
      }
    }
    //And filter out any that turf something else...
    for(int i = this.fProducts.Count-1; i >= 0; i--)
    {
      WelcomeProduct tProduct = (WelcomeProduct)fProducts[i];
      if(tProduct.HideFor != null)
      {
       // The surrounding semicolons allow whole-name matches only: Hide For A matches ;A;B;, but
       // Hide For AB does not.
       if(tHiding.IndexOf(";"+tProduct.HideFor+";") > -1)
       {//Hide!
        fProducts.RemoveAt(i);
       }
      }
    }
    //Finally, sort as per Order...
    fProducts.Sort();
    ShowProducts();
   }

   private void ShowProducts()
   {
    int tHeight = pnl_Top.Height + this.pnl_Bottom.Height;
    for(int i = 0; i < fProducts.Count; i++)
    {
      WelcomeProduct tProduct = (WelcomeProduct)fProducts[i];
      Panel tPanel;
      // The first product reuses the designer panel. Each later one is a new top-docked panel
      // brought to the front, which docks it below the panels already placed and keeps the sorted
      // order.
      if(i == 0)
       tPanel = this.pnl_Product1;
      else
      {
       tPanel = new Panel();
       tPanel.Parent = this;
       tPanel.Dock = System.Windows.Forms.DockStyle.Top;
       tPanel.BringToFront();
      }
      tPanel.Height = tProduct.Image.Height;
      tPanel.BackgroundImage = tProduct.Image;
      tPanel.Cursor = System.Windows.Forms.Cursors.Hand;
      tPanel.Click += new EventHandler(PanelClick);
      tProduct.Panel = tPanel;
      tHeight = tHeight + tPanel.Height;
    }
    // The height is both fixed panels plus every image; two 101-pixel images give 86 + 72 + 202 =
    // 360.
    ClientSize = new Size(600, tHeight);
   }

   private void DismissProducts()
   {
    // Nothing is written unless the checkbox is ticked. The stored version then hides each product
    // until a higher build is installed.
    if(!this.cb_Dismiss.Checked) return;
    for(int i = 0; i < fProducts.Count; i++)
    {
      WelcomeProduct tProduct = (WelcomeProduct)fProducts[i];
      tProduct.RegistryKey.SetValue("Dismissed Version", tProduct.InstalledVersion);
    }
   }

   /// <summary>
   /// Compares only the number after the last dot. Installed 1.0.120 against dismissed 1.0.118
   /// gives 118 &gt;= 120, which is false, so the product shows. A missing or dotless installed
   /// version counts as dismissed; a missing or dotless dismissed version does not.
   /// </summary>
   private bool VersionDismissed(string aInstalledVersion, string aDismissedVersion)
   {
    if(aInstalledVersion == null || aInstalledVersion.Length == 0) return true;

    int tPos = aInstalledVersion.LastIndexOf('.');
    if(tPos == -1) return true;
    int tInstalledBuild = int.Parse(aInstalledVersion.Substring(tPos+1));

    if(aDismissedVersion == null || aDismissedVersion.Length == 0) return false;

    tPos = aDismissedVersion.LastIndexOf('.');
    if(tPos == -1) return false;
    int tDismissedBuild = int.Parse(aDismissedVersion.Substring(tPos+1));

    return tDismissedBuild >= tInstalledBuild;
   }
  }

  internal class WelcomeProduct : IComparable
  {
   public string Name;
   public string HideFor;
   public Image Image;
   public int Order;
   public string InstalledVersion;
   public string VideoUrl;
   public string DevCenterUrl;
   public RegistryKey RegistryKey;
   public Panel Panel; //Actual control presenting this...

   public WelcomeProduct()
   {

   }

   /// <summary>
   /// Compares by Order alone, so ArrayList.Sort arranges products in ascending Order.
   /// </summary>
   public int CompareTo(Object obj)
   {
    return Order.CompareTo(((WelcomeProduct)obj).Order);
   }

  }
}
