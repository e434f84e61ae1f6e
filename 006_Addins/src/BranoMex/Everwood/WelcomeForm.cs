using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Addins;
using BranoMex.Everwood.Live;
using BranoMex.Everwood.Resources;

namespace BranoMex.Everwood
{
  public partial class WelcomeForm : Form
  {
      const int BASE_X = 0;
      const int BASE_Y = 0;
      const int PRODUCT_X = BASE_X + 1;
      const int FORM_WIDTH = BASE_X + 598;

    const float BASE_DPI = 96.0f;
    private List<Product> fProducts;
    private int fInfoBandY = 0;
    private Image fTopImage;
    private Image fWelcomeImage;
    private Image fBottomImage;
    private Image fBottomTextImage;
    private Image fBetaImage;
    private Image fInfoBandImage;
    private bool fShowAll;


    private int fScale;
    private ProductCatalog fController;


    private PictureBox btn_Close;
    private System.ComponentModel.Container components;

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WelcomeForm));
        this.btn_Close = new PictureBox();
        this.cb_DontShowAgain = new System.Windows.Forms.CheckBox();
        ((System.ComponentModel.ISupportInitialize)(this.btn_Close)).BeginInit();
        this.SuspendLayout();
        // 
        // btn_Close
        // 
        this.btn_Close.BackColor = System.Drawing.Color.Transparent;
        this.btn_Close.Cursor = System.Windows.Forms.Cursors.Hand;
        resources.ApplyResources(this.btn_Close, "btn_Close");
        this.btn_Close.Name = "btn_Close";
        this.btn_Close.TabStop = false;
        this.btn_Close.Click += new System.EventHandler(this.btn_Close_Click);
        // 
        // cb_DontShowAgain
        // 
        resources.ApplyResources(this.cb_DontShowAgain, "cb_DontShowAgain");
        this.cb_DontShowAgain.Cursor = System.Windows.Forms.Cursors.Hand;
        this.cb_DontShowAgain.Name = "cb_DontShowAgain";
        this.cb_DontShowAgain.UseVisualStyleBackColor = true;
        // 
        // WelcomeForm
        // 
        this.BackColor = System.Drawing.Color.Fuchsia;
        resources.ApplyResources(this, "$this");
        this.ControlBox = false;
        this.Controls.Add(this.cb_DontShowAgain);
        this.Controls.Add(this.btn_Close);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
        this.KeyPreview = true;
        this.Name = "WelcomeForm";
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        this.TransparencyKey = System.Drawing.Color.Fuchsia;
        this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.WelcomeForm_KeyPress);
        this.MouseEnter += new System.EventHandler(this.WelcomeForm_MouseEnter);
        this.MouseLeave += new System.EventHandler(this.WelcomeForm_MouseLeave);
        this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.WelcomeForm_MouseMove);
        ((System.ComponentModel.ISupportInitialize)(this.btn_Close)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private void SetScale()
    {
      float lDpiX;
      using (var g = CreateGraphics())
        lDpiX = g.DpiX;

      // Rounds the DPI ratio to the nearest whole factor, capped at 3. For example, 144 dpi gives
      // 1.5 + 0.5 = 2, and 120 dpi gives 1.75, which truncates to 1. Within 0.1 of 96 the scale
      // stays 1.
      if (Math.Abs(lDpiX - BASE_DPI) > 0.1)
        fScale = Math.Min((int)(lDpiX / BASE_DPI + 0.5), 3);
      else
        fScale = 1;
    }

    private void LoadImages()
    {
      // Top and Bottom are stretched from the 1x bitmaps, while the others have their own 2x and
      // 3x versions. Any scale other than 2 or 3 uses the 1x set.
      switch (fScale)
      {
        case 2:
          fTopImage = new Bitmap(Images.Top, new Size(Images.Top.Width * 2, Images.Top.Height * 2));
          fWelcomeImage = Images.Welcome2x;
          fBottomImage = new Bitmap(Images.Bottom, new Size(Images.Bottom.Width * 2, Images.Bottom.Height * 2));
          fBottomTextImage = Images.BottomText2x;
          fBetaImage = Images.Beta2x;
          btn_Close.Image = Images.CloseButton2x;
          break;
        case 3:
          fTopImage = new Bitmap(Images.Top, new Size(Images.Top.Width * 3, Images.Top.Height * 3));
          fWelcomeImage = Images.Welcome3x;
          fBottomImage = new Bitmap(Images.Bottom, new Size(Images.Bottom.Width * 3, Images.Bottom.Height * 3));
          fBottomTextImage = Images.BottomText3x;
          fBetaImage = Images.Beta3x;
          btn_Close.Image = Images.CloseButton3x;
          break;
        default:
          fTopImage = Images.Top;
          fWelcomeImage = Images.Welcome;
          fBottomImage = Images.Bottom;
          fBottomTextImage = Images.BottomText;
          fBetaImage = Images.Beta;
          btn_Close.Image = Images.CloseButton;
          break;
      }
    }

    private void DismissProductsIfNeeded()
    {
      if (cb_DontShowAgain.Checked)
        fController?.DismissProducts();
    }

    private void WelcomeForm_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Escape acts like the close button.
      if (e.KeyChar == (char)Keys.Escape)
        btn_Close_Click(sender, EventArgs.Empty);
    }

    private void WelcomeForm_MouseEnter(object sender, EventArgs e)
    {
    }

    private void WelcomeForm_MouseMove(object sender, MouseEventArgs e)
    {
      // Shows the hand over the span from the first product's top to the bottom of the info band,
      // matching the clickable area.
      if ((fProducts?.Count ?? 0) > 0 && e.Location.Y > fProducts[0].FirstTopY && e.Location.Y < fInfoBandY + (fInfoBandImage?.Height ?? 0))
        Cursor = Cursors.Hand;
      else
        Cursor = Cursors.Default;
    }

    private void WelcomeForm_MouseLeave(object sender, EventArgs e)
    {
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // fScale is 0 until SetScale runs, and no images are loaded before then.
      if (fScale == 0) return;

      var gr = e.Graphics;
      int X = BASE_X;
      int Y = BASE_Y;
      gr.DrawImageUnscaled(fTopImage, new Point(X, Y));
      gr.DrawImageUnscaled(fWelcomeImage, new Point(X, Y));
      Y += fTopImage.Height;

      if (fProducts != null)
        foreach (var lProduct in fProducts)
        {
          var lImage = lProduct.GetImage(fScale);
          if (lImage != null)
            gr.DrawImageUnscaled(lImage, new Point(X + 1, Y));

          // MouseMove and OnMouseClick hit-test against these tops, so clicks use the positions
          // from the most recent paint.
          lProduct.FirstTopY = Y;
          Y += lImage?.Height ?? 0;

          // The badge sits 10 px in from the image's top-right corner. Y has already moved past
          // the image, so its height is subtracted back.
          if (lProduct.IsBeta)
            gr.DrawImageUnscaled(fBetaImage, new Point(X + 1 + (lImage?.Width ?? 0) - fBetaImage.Width - 10, Y - (lImage?.Height ?? 0) + 10));
        }
      // Read by the same hit-tests to locate the info band.
      fInfoBandY = Y;
      if (fInfoBandImage != null)
      {
        gr.DrawImageUnscaled(fInfoBandImage, new Point(X, Y));
        Y += fInfoBandImage.Height;
      }

      gr.DrawImageUnscaled(fBottomImage, new Point(X, Y));

      var lPen = new Pen(Color.Black);
      lPen.Width *= fScale;
      var lMaxX = ClientSize.Width - 1;
      var lMaxY = ClientSize.Height - 1;
      // Moves the left and top lines inward by fScale - 1 so the widened pen stays inside the
      // client area.
      var lOffset = fScale - 1;
      gr.DrawLine(lPen, new Point(X + lOffset, BASE_Y), new Point(X + lOffset, lMaxY));
      gr.DrawLine(lPen, new Point(lMaxX, BASE_Y), new Point(lMaxX, lMaxY));
      gr.DrawLine(lPen, new Point(BASE_X, BASE_Y + lOffset), new Point(lMaxX, BASE_Y + lOffset));
      gr.DrawLine(lPen, new Point(BASE_X, lMaxY), new Point(lMaxX + 1, lMaxY));

      if (!fShowAll)
        gr.DrawImageUnscaled(fBottomTextImage, X, Y);
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
      var lY = e.Location.Y;
      if (fProducts != null)
        foreach (var lProduct in fProducts)
        {
          // The bounds are strict, so the top pixel row of each image belongs to no product.
          if (lY > lProduct.FirstTopY && lY < lProduct.FirstTopY + (lProduct.GetImage(fScale)?.Height ?? 0))
          {
            if (lProduct.HasDescription)
            {
              // Abort from the details form dismisses the products if requested and closes with
              // OK, which ShouldShow returns as true.
              if (BranoMex.Everwood.Live.Live.ShowWinformWithParent(new WelcomeProductInfoForm(lProduct, fScale)) == DialogResult.Abort)
              {
                DismissProductsIfNeeded();
                DialogResult = DialogResult.OK;
                Close();
              }
            }
            else
            {
              var lPSI = new ProcessStartInfo();
              lPSI.UseShellExecute = true;
              lPSI.FileName = lProduct.WebLink;
              Process.Start(lPSI);
            }
            break;
          }
        }

      // Tested even after a product hit, since the product rows end at fInfoBandY.
      if (lY > fInfoBandY && lY < fInfoBandY + (fInfoBandImage?.Height ?? 0))
        BranoMex.Everwood.Live.Live.ShowProductManager();
    }

    public static bool ShouldShow(bool aShowAll = false)
    {
      var lKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\BranoMex\Everwood\Welcome");
      // A missing value defaults to the char '1', which "as string" turns into null, so only a
      // stored string "1" hides the form.
      var lHideWelcomeForm = lKey != null && lKey.GetValue("HideWelcomeForm", '1') as string == "1";

      if (aShowAll || (ProductCatalog.Shared.GetProducts().Any() && !lHideWelcomeForm))
      {
        // Set before the form is built so the images load for the UI culture.
        Images.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
        var lFrm = new WelcomeForm(ProductCatalog.Shared, aShowAll);
        return BranoMex.Everwood.Live.Live.ShowWinformWithParent(lFrm) == DialogResult.OK;
      }
      return false;
    }

    /// <summary>
    /// Needs LoadImages to have run first, because it reads fTopImage and fBottomImage. The height
    /// must match the stacking in OnPaint: top, each product, info band, bottom. At scale 2 the
    /// width is 1196.
    /// </summary>
    public void LayoutForm()
    {
      int X = 598 * fScale;
      int Y = fTopImage.Height;

      if (fShowAll)
        fProducts = fController?.GetAllProducts();
      else
        fProducts = fController?.GetProducts()?.ToList();

      if (fProducts != null)
        foreach (var lImage in fProducts)
          Y += lImage.GetImage(fScale)?.Height ?? 0;

      Y += fBottomImage.Height;
      Y += fInfoBandImage?.Height ?? 0;

      ClientSize = new Size(X, Y);
      btn_Close.Location = new Point(556 * fScale, 10 * fScale);
      cb_DontShowAgain.Width = 18 * fScale;
      cb_DontShowAgain.Height = 18 * fScale;
      cb_DontShowAgain.Location = new Point(18 * fScale, ClientSize.Height - 20 * fScale - cb_DontShowAgain.Height);
    }

    private CheckBox cb_DontShowAgain;
    public ProductCatalog GetCatalog() => fController;
    public void SetCatalog(ProductCatalog aCatalog) => fController = aCatalog;
  }
}
