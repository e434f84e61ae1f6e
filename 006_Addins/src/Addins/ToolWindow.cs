using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Addins
{
	[ToolboxItem(false)]
  public class WizardPage : System.Windows.Forms.Panel
  {
    public WizardPage()
    {
    }

    /// <summary>
    /// Picks the focusable direct child with the lowest TabIndex; on a tie the first one found
    /// wins. With none, the page itself takes focus.
    /// </summary>
    public void FocusFirstControl()
    {
      Control lCtrlToFocus = null;
      //find the control with the lowest tab index
      if (Controls != null)
        foreach (Control lCtrl in Controls)
          if (lCtrl.CanFocus && ((lCtrlToFocus == null) || (lCtrl.TabIndex < lCtrlToFocus.TabIndex)))
            lCtrlToFocus = lCtrl;

      if (lCtrlToFocus != null)
        lCtrlToFocus.Focus();
      else
        Focus();
    }
  }

  public class WizardControl : System.Windows.Forms.Control
  {
    private WizardPage fActivePage;
    private PageCollection fPages;

    /// <summary>
    /// Hides the previous page first. The new page is reparented here, so it need not be in Pages.
    /// Passing null shows no page and repaints the control.
    /// </summary>
    private void ActivatePage(WizardPage aValue)
    {
      if (fActivePage != null)
        fActivePage.Visible = false;
      fActivePage = aValue;
      if (fActivePage != null)
      {
        fActivePage.Parent = this;
        fActivePage.Dock = DockStyle.Fill;
        fActivePage.Visible = true;
        fActivePage.BringToFront();
        fActivePage.FocusFirstControl();
        fActivePage.Invalidate();
      }
      else
        Invalidate();
    }

    public WizardControl()
    {
      fPages = new PageCollection(this);
    }

    [System.ComponentModel.Category("Wizard")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public PageCollection Pages
    {
      get
      {
        return fPages;
      }
    }

    [System.ComponentModel.Category("Wizard")]
    public int PageCount
    {
      get
      {
        return fPages.Count;
      }
    }

    [System.ComponentModel.Category("Wizard")]
    public int ActivePageIndex
    {
      get
      {
        // Returns -1 when no page is active or the active page is not in Pages.
        return fPages.IndexOf(fActivePage);
      }
      set
      {
        // An empty collection is ignored rather than rejected, which OnRemoveComplete relies on
        // when the last page goes.
        if (fPages.Count == 0)
          return;
        if ((value < 0) || (value >= fPages.Count))
          throw new ArgumentOutOfRangeException("PageIndex", value, "The page index must be between 0 and " + (fPages.Count - 1).ToString());
        ActivatePage(fPages[value]);
      }
    }

    [System.ComponentModel.Category("Wizard")]
    public WizardPage ActivePage
    {
      get
      {
        return fActivePage;
      }
      set
      {
        ActivatePage(value);
      }
    }
  }
}
