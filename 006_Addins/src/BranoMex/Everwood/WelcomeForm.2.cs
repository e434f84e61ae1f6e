/*
 * Shows a borderless dialog that paints its own layout, top to bottom: a banner, one icon row per
 * product from a ProductManager, a status band and a bottom strip. The constructor registers
 * success and failure callbacks on the catalog inside a queued action and starts the version
 * fetch. The callbacks marshal to the UI thread with Invoke to swap the band image, resize the
 * form and repaint. OnPaint stores each product's row top through Rank(int), and the click and
 * mouse-move handlers read those values back to hit-test, so hit-testing depends on a prior paint.
 */
namespace BranoMex.Everwood {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using AddinManagement;

    /// <summary>
    ///   A simple form that allows the user to view messages for version updates and product announcements
    /// </summary>
    public class WelcomeForm : Form {
        /// <summary>
        /// Horizontal origin for everything drawn in OnPaint and for the close button position, so
        /// all images are shifted 8 pixels left of the client edge.
        /// </summary>
        private const int BASE_X = -8; // -8
        private const int BASE_Y = 0;
        private const int PRODUCT_X = 8;
        /// <summary>
        /// Client width is fixed at this value whatever the image widths are; only the height
        /// follows the content.
        /// </summary>
        private const int FORM_WIDTH = 600;

        private delegate void RefreshHandler();

        /// <summary>
        /// Rebuilt by every ResizeToContent call and shared by OnPaint, OnMouseClick and the
        /// mouse-move handler; stays null when the catalog or its query returns null.
        /// </summary>
        private List<ProductInfo> lProducts;

        /// <summary>
        /// Top of the info band as recorded by the most recent paint; it stays 0 until the first
        /// OnPaint, and band clicks and the hand cursor depend on it.
        /// </summary>
        private int lInfoBandY = 0;
        private bool fShowAll = false;

        private System.Windows.Forms.PictureBox btn_Close;
        private System.Windows.Forms.ComboBox cb_UpdateCheck;
        private System.Windows.Forms.CheckBox cb_DontShowAgain;

        private WelcomeForm(ProductManager aProductInfos, bool aShowAll = false) : base() {
            this.InitializeComponent();
            this.fShowAll = aShowAll;
            //Set Vars
            this.fProductCatalog = aProductInfos;

            // The window handle must exist before the fetch is queued, because the download
            // callbacks call Invoke, which needs a handle to marshal to the UI thread.
            this.CreateHandle();
            Application.DoEvents();
            AsyncHelpers.AsyncAction.WrapActionAsync(delegate {
                // called on queue thread
                this.fProductCatalog.AddFailedToGetLatestHandler(VersionInfoDownloadFailed);
                // Both handlers are registered before FetchLatestVersions is called, so a result
                // that arrives quickly still reaches this form.
                this.fProductCatalog.AddGotLatestHandler(VersionInfoDownloadComplete);
                this.fProductCatalog.FetchLatestVersions();
            }, false);


            //Initialize
            this.ResizeToContent();

            //Set up the form to paint over the background
            this.SetStyle(ControlStyles.UserPaint, true);
            // UserPaint with AllPaintingInWmPaint makes OnPaint draw the whole surface, and double
            // buffering keeps the repaint after each band swap from flickering.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;

            // The combo box's only item is selected, then the box is hidden and disabled, so it
            // takes no part in the form.
            this.cb_UpdateCheck.SelectedIndex = 0;
            this.cb_UpdateCheck.Enabled = false;
            this.cb_UpdateCheck.Visible = false;

            //When adding individual product info, we don't need the don't show again flag as we only use it for the welcome form
            if (this.fShowAll) {
                // In show-all mode the form lists hidden products, and the dismiss checkbox is not
                // offered.
                this.cb_DontShowAgain.Visible = false;
            }
        }

        /// <summary>
        ///   Show a form to the user with product information if there are products to show
        /// </summary>
        /// <param name="aShowAlways">Whether or not the form will be shown regardless of product information</param>
        /// <returns>True if the form was closed with an OK result</returns>
        public static bool ShowIfNeeded(bool aShowAlways = false) {
            // The form opens when it is forced or when the ordered product list has at least one
            // entry; otherwise no form is created and false is returned.
            if (aShowAlways || ProductManager.Instance().GetOrderedProducts().Count() > 0) {
                // The image resources are read by the form's field initializers, so their culture
                // has to be set before the constructor runs.
                Resources.Images.Culture = Thread.CurrentThread.CurrentUICulture;
                var aForm = new WelcomeForm(ProductManager.Instance(), aShowAlways);
                // Only OnMouseClick sets DialogResult.OK; closing through the close button or
                // Escape uses Close on the modal form, which yields Cancel, so the result is
                // false.
                return aForm.ShowDialog() == DialogResult.OK;
            }
            return false;
        }

        /// <summary>
        ///   Clean up any resources being used
        /// </summary>
        protected override void Dispose(bool aDisposing) {
            if (aDisposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(aDisposing);
        }

        /// <summary>
        ///   Re-Sets up the borders of the form so that all product info fits 
        /// </summary>
        public void ResizeToContent() {
            //Constant UI
            int x = WelcomeForm.FORM_WIDTH;
            // Height is built from the stacked images. For example, top 100, three icons of 80,
            // bottom 60 and band 40 give 100 + 240 + 60 + 40 - 9 = 431, at a width of 600.
            int y = this.fTop.Height;

            //Get a order list of products
            if (this.fShowAll) {
                // Show-all mode takes the hidden products and normal mode takes the ordered ones,
                // and the same list drives painting and hit-testing.
                this.lProducts = this.fProductCatalog?.GetHiddenProducts();
            } else {
                this.lProducts = this.fProductCatalog?.GetOrderedProducts()?.ToList();
            }

            if (this.lProducts != null) {
                foreach (ProductInfo aProduct in this.lProducts) {
                    // A product without an icon adds no height, which matches the zero-height row
                    // OnPaint gives it.
                    y += aProduct.Icon()?.Height ?? 0;
                }
            }

            y += this.fBottom.Height + (this.fInfoBand?.Height ?? 0) - 9;

            // The close button sits 18 pixels left of the top image's right edge (after the BASE_X
            // shift) and 10 pixels down; a 600-wide top and a 30-wide button give x = -8 + 600 -
            // 30 - 18 = 544.
            this.btn_Close.Location = new Point((WelcomeForm.BASE_X + this.fTop.Width - this.fCloseButton.Width - 18), 10);
            this.btn_Close.Image = this.fCloseButton;

            //Resize the form
            this.ClientSize = new System.Drawing.Size(x, y);
        }

        /// <summary>
        /// Draws the layers in order while curTop tracks the next free y; row positions must follow
        /// the same sums as ResizeToContent, or the content will not fit the client size.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            //The current 'top' of the window that products will be drawn on
            int curTop = WelcomeForm.BASE_Y;
            Int32 x = WelcomeForm.BASE_X;

            //Draw the 'welcome' section
            e.Graphics.DrawImage(this.fTop, new Point(x, curTop));
            // The welcome image is drawn over the top image at the same origin.
            e.Graphics.DrawImage(this.fWelcome, new Point(x, curTop));

            //Update our top position
            curTop = curTop + this.fTop.Height;

            if (lProducts != null) {
                foreach (ProductInfo aInfo in this.lProducts) {
                    if (aInfo.Icon() != null) {
                        e.Graphics.DrawImage(aInfo.Icon(), new Point(x + WelcomeForm.PRODUCT_X, curTop));
                    }
                    //Draw a drop shadow
                    e.Graphics.DrawImage(this.fProductShadow, new Point(x + WelcomeForm.PRODUCT_X + (aInfo.Icon()?.Width ?? 0) - 1, curTop));

                    // The row's top y is stored on the product before curTop advances;
                    // OnMouseClick and the mouse-move handler use it as the row's start.
                    aInfo.Rank(curTop);
                    curTop = curTop + (aInfo.Icon()?.Height ?? 0);

                    if (aInfo.IsPreview()) {
                        // curTop already points below the row, so the icon height is subtracted to
                        // put the beta badge 10 pixels inside the icon's top-right corner.
                        e.Graphics.DrawImage(this.fBeta, new Point(x + WelcomeForm.PRODUCT_X + (aInfo.Icon()?.Width ?? 0) - this.fBeta.Width - 10, curTop - (aInfo.Icon()?.Height ?? 0) + 10));
                    }

                    if (aInfo.ShowSamples() || !String.IsNullOrEmpty(aInfo.WikiUrl2())) {
                        // The info badge marks rows that respond to a click, placed 10 pixels
                        // inside the icon's bottom-right corner.
                        e.Graphics.DrawImage(this.fInfoBadge, new Point(x + WelcomeForm.PRODUCT_X + (aInfo.Icon()?.Width ?? 0) - this.fInfoBadge.Width - 10, curTop - this.fInfoBadge.Height - 10));
                    }
                }
            }

            //Draw the info band below the products
            this.lInfoBandY = curTop;
            // The band's y is saved so that clicks and the cursor check can find the band area.
            e.Graphics.DrawImage(this.fInfoBand, new Point(x, curTop));

            //Update our top position
            curTop = curTop + this.fInfoBand.Height;

            //Draw some more bottom
            e.Graphics.DrawImage(this.fBottom, new Point(x, curTop));

            //Draw the bottom title
            if (!this.fShowAll) {
                // Only the leftmost 200 pixels of the bottom text image are copied, unscaled.
                e.Graphics.DrawImage(this.fBottomText, new Rectangle(x, curTop, 200, this.fBottomText.Height), new Rectangle(0, 0, 200, this.fBottomText.Height), GraphicsUnit.Pixel);
            }

            //Update our top position
            curTop = curTop + this.fInfoBand.Height;
        }

        /// <summary>
        /// Both bounds are strict, so a click exactly on a row boundary hits no row; after the
        /// product check, the info band check runs as well.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e) {
            if (lProducts != null) {
                foreach (ProductInfo aInfo in this.lProducts) {
                    if (e.Location.Y > aInfo.Rank() && e.Location.Y < (aInfo.Rank() + (aInfo.Icon()?.Height ?? 0))) {
                        if (aInfo.ShowSamples()) {
                            //Show the product details and if we abort, close the form and set the return value to true
                            if (new WelcomeProductInfoForm(aInfo).ShowDialog() == DialogResult.Abort) {
                                // An Abort result from the product form counts as acceptance: the
                                // dismiss choice is saved and the dialog ends with OK.
                                this.fDontShowAgain_Save();
                                this.DialogResult = DialogResult.OK;
                                this.Close();
                            }
                        } else if (!String.IsNullOrEmpty(aInfo.WikiUrl2())) {
                            //Just Show!
                            ProcessStartInfo aPSInfo = new ProcessStartInfo();
                            aPSInfo.UseShellExecute = true;
                            aPSInfo.FileName = aInfo.WikiUrl2();
                            // UseShellExecute opens the address with the system's default handler
                            // instead of starting it as an executable.
                            Process.Start(aPSInfo);
                        }
                        // Only the first row containing the click is handled.
                        break;
                    }
                }
            }

            //Open for Everwood Info
            if (e.Location.Y > this.lInfoBandY && e.Location.Y < this.lInfoBandY + this.fInfoBand.Height) {
                // A click inside the band opens a fixed web page, whatever colour the band shows.
                ProcessStartInfo aPSInfo = new ProcessStartInfo();
                aPSInfo.UseShellExecute = true;
                aPSInfo.FileName = @"http://www.vendor.example/everwoodversioncheck";
                Process.Start(aPSInfo);
            }
        }

        public ProductManager GetProductCatalog() => this.fProductCatalog;

        public void SetProductCatalog(ProductManager value) => this.fProductCatalog = value;

        public Image GetBandImage() => this.fInfoBand;

        /// <summary>
        /// Unlike the download callbacks, this setter does not resize or repaint; the caller has to
        /// call ResizeToContent and Invalidate.
        /// </summary>
        public void SetBandImage(Image value) => this.fInfoBand = value;

        /// <summary>
        ///   Triggered when the forms mouse leaves this form
        /// </summary>
        private void WelcomeForm_MouseLeave(object sender, EventArgs e) { }

        /// <summary>
        ///   Triggered when the forms mouse enters this form
        /// </summary>
        private void WelcomeForm_MouseEnter(object sender, EventArgs e) { }

        /// <summary>
        ///   Triggered when the mouse is moved on this form
        /// </summary>
        private void WelcomeForm_MouseMove(object sender, MouseEventArgs e) {
            // The hand cursor covers the span from the first product's stored row top down to the
            // bottom of the info band.
            if (this.lProducts?.Count > 0 && e.Location.Y > this.lProducts[0].Rank() &&
                e.Location.Y < (lInfoBandY + this.fInfoBand.Height)) {
                this.Cursor = Cursors.Hand;
            } else {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        ///   Triggered when the user uses one of the key combinations
        /// </summary>
        private void WelcomeForm_KeyPress(object sender, KeyPressEventArgs e) {
            // KeyPreview lets the form see Escape first, and Escape goes through the close handler
            // so the callbacks are removed and the dismiss choice is saved.
            if (e.KeyChar == (char)Keys.Escape) {
                this.btn_Close_Click(sender, EventArgs.Empty);
            }
        }

        private void fDontShowAgain_Save() {
            if (cb_DontShowAgain.Checked)  {
                // Dismissal happens only when the box is ticked, and it is skipped when there is
                // no catalog.
                this.fProductCatalog?.DismissCurrentVersions();
            }
        }

        /// <summary>
        ///   Triggered when the user presses the close button
        /// </summary>
        private void btn_Close_Click(object sender, EventArgs e) {
            //remove callbacks
            this.fProductCatalog.RemoveFailedToGetLatestHandler(this.VersionInfoDownloadFailed);
            this.fProductCatalog.RemoveGotLatestHandler(this.VersionInfoDownloadComplete);

            // The callbacks are removed before Close, so a fetch that finishes afterwards no
            // longer calls Invoke on this form.
            this.fDontShowAgain_Save();

            //close the form
            this.Close();
        }
        
        private void VersionInfoDownloadFailed(Object sender, EventArgs e) {
            // Invoke runs the refresh synchronously on the UI thread, and the callback's thread
            // waits until it finishes.
            this.Invoke(new RefreshHandler(downloadFailedGraphic));
        }

        private void downloadFailedGraphic() {
            //Update the image and the size
            this.fInfoBand = Resources.Images.InfoBandRed;
            // The new band may differ in height, so the form is measured again before the repaint.
            this.ResizeToContent();

            //Redraw
            this.Invalidate();
        }


        private void VersionInfoDownloadComplete(Object sender, EventArgs e) {
            // Pending updates and a failed download both give the red band, no pending updates
            // gives green, and the blue band stays until either callback arrives.
            if (this.fProductCatalog.HasPendingUpdates()) {
                this.Invoke(new RefreshHandler(applyVersionInfoGraphic));
            } else {
                this.Invoke(new RefreshHandler(noUpdateGraphic));
            }
        }

        private void applyVersionInfoGraphic() {
            //Update the image and the size
            this.fInfoBand = Resources.Images.InfoBandRed;
            this.ResizeToContent();

            //Redraw
            this.Invalidate();
        }

        private void noUpdateGraphic() {
            this.fInfoBand = Resources.Images.InfoBandGreen;
            this.ResizeToContent();

            //Redraw
            this.Invalidate();
        }

        /// <summary>
        /// ResizeToContent later replaces the close button location and the client size set here.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WelcomeForm));
            this.btn_Close = new System.Windows.Forms.PictureBox();
            this.cb_UpdateCheck = new System.Windows.Forms.ComboBox();
            this.cb_DontShowAgain = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.btn_Close)).BeginInit();
            this.SuspendLayout();
            // 
            // btn_Close
            // 
            this.btn_Close.BackColor = System.Drawing.Color.Transparent;
            this.btn_Close.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Close.Location = new System.Drawing.Point(142, 121);
            this.btn_Close.Name = "btn_Close";
            this.btn_Close.Size = new System.Drawing.Size(100, 50);
            this.btn_Close.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.btn_Close.TabIndex = 0;
            this.btn_Close.TabStop = false;
            this.btn_Close.Click += new System.EventHandler(this.btn_Close_Click);
            // 
            // cb_DontShowAgain
            // 
            this.cb_DontShowAgain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cb_DontShowAgain.AutoSize = true;
            this.cb_DontShowAgain.Location = new System.Drawing.Point(12, 410);
            this.cb_DontShowAgain.Name = "cb_DontShowAgain";
            this.cb_DontShowAgain.Size = new System.Drawing.Size(15, 14);
            this.cb_DontShowAgain.TabIndex = 1;
            this.cb_DontShowAgain.UseVisualStyleBackColor = true;
            // 
            // cb_UpdateCheck
            // 
            this.cb_UpdateCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cb_UpdateCheck.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_UpdateCheck.FormattingEnabled = true;
            this.cb_UpdateCheck.Items.AddRange(new object[] {
            "Not Implemented Yet"});
            this.cb_UpdateCheck.Location = new System.Drawing.Point(372, 406);
            this.cb_UpdateCheck.Name = "cb_UpdateCheck";
            this.cb_UpdateCheck.Size = new System.Drawing.Size(121, 21);
            this.cb_UpdateCheck.TabIndex = 2;
            // 
            // WelcomeForm
            // 
            this.BackColor = System.Drawing.Color.Fuchsia;
            this.ClientSize = new System.Drawing.Size(547, 435);
            this.ControlBox = false;
            this.Controls.Add(this.cb_UpdateCheck);
            this.Controls.Add(this.cb_DontShowAgain);
            this.Controls.Add(this.btn_Close);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "WelcomeForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Welcome...";
            this.TransparencyKey = System.Drawing.Color.Fuchsia;
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.WelcomeForm_KeyPress);
            this.MouseEnter += new System.EventHandler(this.WelcomeForm_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.WelcomeForm_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.WelcomeForm_MouseMove);
            ((System.ComponentModel.ISupportInitialize)(this.btn_Close)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private ProductManager fProductCatalog;

        /// <summary>
        /// Starts as the blue band; the download callbacks replace it with red or green.
        /// </summary>
        private Image fInfoBand = BranoMex.Everwood.Resources.Images.InfoBandBlue;

        private Image fTop = Resources.Images.Top;

        private Image fWelcome = Resources.Images.Welcome;

        private Image fCloseButton = Resources.Images.CloseButton;

        private Image fBeta = Resources.Images.Beta;

        private Image fInfoBadge = Resources.Images.InfoBadge48;

        private Image fProductShadow = Resources.Images.ProductShadow;

        private Image fBottom = Resources.Images.Bottom;

        private Image fBottomText = Resources.Images.BottomText;

        /// <summary>
        /// It is never assigned in this class, which is why Dispose checks it for null.
        /// </summary>
        private System.ComponentModel.Container components = null;
    }
}
