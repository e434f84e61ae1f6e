using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinManagement;
using BranoMex.Everwood;
using Microsoft.Win32;
using Xunit;

namespace BranoMex.Tests.Addins
{
    [Collection("Everwood IDE")]
    public class WelcomeFormTests
    {
        // A new product key each time: Mono's registry can go wrong on a key made again in one process.
        readonly string Product = "EverwoodTestProduct" + Guid.NewGuid().ToString("N");
        const string Products = @"Software\BranoMex\Everwood\Welcome\Products\";
        const string Shown = @"Software\BranoMex\Everwood\Welcome\Show\";

        static object Call(object target, string method, params object[] args)
        {
            // A missing method gives null, so Invoke then fails with NullReferenceException. An
            // overloaded name throws AmbiguousMatchException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        static T Open<T>() where T : Form
        {
            // Single throws unless exactly one form of the type is open, so a form left open by
            // another test breaks this.
            return Application.OpenForms.OfType<T>().Single();
        }

        /// <summary>
        /// Runs the step once the next modal loop is running.
        /// </summary>
        static void WhenShown(Action step)
        {
            // This is a WinForms timer, so the tick runs on the UI thread once a message loop,
            // such as ShowDialog's, is pumping.
            var timer = new Timer { Interval = 300 };
            // The timer is stopped before the step, so a step that enters another modal loop is
            // not ticked again by the same timer.
            timer.Tick += (s, e) => { timer.Stop(); timer.Dispose(); step(); };
            timer.Start();
        }

        /// <summary>
        /// The product store's data as a product's installer leaves it: the product, its image and
        /// .NET samples, shown for the given IDE. Returns the samples folder.
        /// </summary>
        string AddProduct(string aShowFor)
        {
            string folder = IdeFixture.NewFolder();
            string image = Path.Combine(folder, "product.png");
            using (var bitmap = new Bitmap(598, 60))
                bitmap.Save(image);
            string samples = Path.Combine(folder, "Samples");
            Directory.CreateDirectory(Path.Combine(samples, "Hello World"));
            // The "_old" folder is hidden by the store's welcome form but listed by the classic
            // one.
            Directory.CreateDirectory(Path.Combine(samples, "_old"));

            using (var key = Registry.CurrentUser.CreateSubKey(Products + Product))
            {
                key.SetValue("Image", image);
                key.SetValue("Display Name", "Test Product");
                key.SetValue("Installed Version", "1.0.1.5");
                key.SetValue("Order", "1");
                key.SetValue("Video URL", "http://video.example/intro");
                using (var sampleKey = key.CreateSubKey("Samples for .NET"))
                    sampleKey.SetValue("Folder", samples);
            }
            using (var key = Registry.CurrentUser.CreateSubKey(Shown + aShowFor))
                key.SetValue(Product, "");
            return samples;
        }

        void RemoveProduct(string aShowFor)
        {
            IdeFixture.ClearValues(Shown + aShowFor);
            // Passing false means an already deleted key does not throw.
            Registry.CurrentUser.DeleteSubKeyTree(Products + Product, false);
        }

        [Fact]
        public void ALatestVersionWithAHigherMajorIsNewerThanTheInstalledOne()
        {
            var product = new ProductInfo();
            product.InstalledVersion("1.9.0.5");
            product.LatestVersion("2.0.0.1");
            Assert.True(product.HasNewerVersion());
        }

        [Fact]
        public void TheWelcomeFormListsTheStoresProductsAndOpensTheSamplePickedInItsInfoForm()
        {
            var ide = IdeFixture.Ide;
            string samples = AddProduct(ide.ApplicationName);
            try
            {
                string[] listed = null, languages = null, sampleNames = null;
                string infoTitle = null, samplesText = null;
                // The callbacks only copy results into locals. The asserts run after the form's
                // modal loop has returned.
                WhenShown(() =>
                {
                    var welcome = Open<WelcomeForm>();
                    listed = ((System.Collections.Generic.List<ProductInfo>)welcome.GetType().GetField("lProducts", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(welcome)).Select(p => p.DisplayName()).ToArray();
                    // This is set up before the click so that it fires inside the info form's
                    // modal loop.
                    WhenShown(() =>
                    {
                        var info = Open<WelcomeProductInfoForm>();
                        infoTitle = info.Text;
                        samplesText = info.Controls.Find("lbl_Samples", true).Single().Text;
                        languages = ((ComboBox)info.Controls.Find("cb_Languages", true).Single()).Items.Cast<object>().Select(i => i.ToString()).ToArray();
                        var list = (ListBox)info.Controls.Find("lb_Samples", true).Single();
                        sampleNames = list.Items.Cast<object>().Select(i => i.ToString()).ToArray();
                        list.SelectedIndex = 0;
                        // The double-click opens the picked sample. It must also end both forms,
                        // or ShowWelcomeForm never returns.
                        Call(info, "lb_Samples_DoubleClick", list, EventArgs.Empty);
                    });
                    // A click on the product's strip opens its info form.
                    Call(welcome, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 20, ((ProductInfo)ProductManager.Instance().ProductsByName()[Product]).Rank() + 5, 0));
                });

                ide.ShowWelcomeForm(true);

                Assert.Equal(new[] { "Test Product" }, listed);
                Assert.Equal("Welcome to Test Product", infoTitle);
                Assert.Equal("Select a sample application from the list below to get started with Test Product", samplesText);
                Assert.Equal(new[] { ".NET Samples" }, languages);
                Assert.Equal(new[] { "Hello World" }, sampleNames);
                // OpenedFolders keeps every opening, so the newest entry is this test's.
                Assert.Equal(Path.Combine(samples, "Hello World"), ide.OpenedFolders.Last());
            }
            finally
            {
                RemoveProduct(ide.ApplicationName);
            }
        }

        [Fact]
        public void TheClassicWelcomeFormListsTheShownProductsAndOpensTheSamplePickedInItsInfoForm()
        {
            var ide = IdeFixture.Ide;
            // The classic form reads its Show key under IdeNameEx, while the store's form reads it
            // under ApplicationName.
            string samples = AddProduct(ide.IdeNameEx);
            try
            {
                string[] languages = null, sampleNames = null;
                string infoTitle = null;
                WhenShown(() =>
                {
                    var welcome = Open<BranoMex.Everwood.Welcome.WelcomeForm>();
                    var product = (BranoMex.Everwood.Welcome.WelcomeProduct)((System.Collections.ArrayList)welcome.GetType().GetField("fProducts", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(welcome))[0];
                    WhenShown(() =>
                    {
                        var info = Open<BranoMex.Everwood.Welcome.WelcomeProductInfoForm>();
                        infoTitle = info.Text;
                        languages = ((ComboBox)info.Controls.Find("cb_Languages", true).Single()).Items.Cast<object>().Select(i => i.ToString()).ToArray();
                        var list = (ListBox)info.Controls.Find("lb_Samples", true).Single();
                        sampleNames = list.Items.Cast<object>().Select(i => i.ToString()).ToArray();
                        // The sample is picked by name rather than index, and the assert below
                        // sorts, because the classic list's order is not relied on.
                        list.SelectedIndex = Array.IndexOf(sampleNames, "Hello World");
                        Call(info, "lb_Samples_DoubleClick", list, EventArgs.Empty);
                    });
                    // A click on the product's panel opens its info form.
                    Call(welcome, "PanelClick", product.Panel, EventArgs.Empty);
                });

                // Execute returns true after the sample pick has closed the form.
                Assert.True(BranoMex.Everwood.Welcome.WelcomeForm.Execute());

                Assert.Equal("Welcome to Test Product", infoTitle);
                Assert.Equal(new[] { ".NET Samples" }, languages);
                // The classic form lists every sample folder, "_old" ones too.
                Assert.Equal(new[] { "Hello World", "_old" }, sampleNames.OrderBy(n => n, StringComparer.Ordinal));
                Assert.Equal(Path.Combine(samples, "Hello World"), ide.OpenedFolders.Last());
            }
            finally
            {
                RemoveProduct(ide.IdeNameEx);
            }
        }
    }
}
