/*
 * Hosts a set of FocusablePanel pages and shows one of them at a time, filling the control. Pages
 * are chosen through CurrentPage or PageIndex, and both go through SetPage, which hides the
 * previous page before showing the new one.
 */
using System.ComponentModel;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
namespace AddinManagement
{
    public class WizardView : Control
    {
        private PanelCollection _pages;
        private FocusablePanel _wizardPage;

        public WizardView()
        {
            _pages = new PanelCollection(this);
        }

        #region Properties

        [Category("Wizard"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public PanelCollection Pages => _pages;

        [Category("Wizard")]
        public int PageCount => _pages.Count;
        
        [Category("Wizard")]
        public int PageIndex
        {
            // Returns the position of the page being shown within Pages.
            get => _pages.IndexOf(_wizardPage);
            set {
                // An empty collection makes any assignment a no-op instead of an out-of-range
                // error.
                if (_pages.Count == 0) return;
                if (value < 0 || value >= _pages.Count) 
                    throw new System.ArgumentOutOfRangeException("PageIndex", value, "The page index must be between 0 and " + (_pages.Count - 1));
                this.SetPage(_pages[value]);
            }
        }
        
        [Category("Wizard")]
        public FocusablePanel CurrentPage
        {
            get => _wizardPage;
            set => SetPage(value);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// The new page is parented to this control, docked to fill it, brought to the front and
        /// given focus on its first control. Passing null hides the current page and repaints the
        /// empty view.
        /// </summary>
        private void SetPage(FocusablePanel page)
        {
            if (_wizardPage != null)
                _wizardPage.Visible = false;
            
            _wizardPage = page;
            if (_wizardPage != null)
            {
                _wizardPage.Parent = this;
                _wizardPage.Dock = DockStyle.Fill;
                _wizardPage.Visible = true;
                _wizardPage.BringToFront();
                _wizardPage.FocusFirstControl();
                _wizardPage.Invalidate();
            }
            else Invalidate();
        }
    }
}
