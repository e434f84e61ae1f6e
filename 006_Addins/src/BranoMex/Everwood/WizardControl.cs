/*
 * A control that shows one page panel at a time. Setting ActivePage or PageIndex hides the
 * previous page, then parents the new one, docks it to fill the control, brings it to the front
 * and focuses its first focusable child in tab order.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BranoMex.Everwood {
#region WizardPage
[ ToolboxItem(false) ]
public class WizardPage : Panel {

	public
	WizardPage() {
	}

	/// <summary>
	/// Picks the focusable direct child with the lowest TabIndex, keeping the earlier one on a tie.
	/// If no child can take focus, the page itself is focused.
	/// </summary>
	public
	void FocusFirstTabIndex() {
		Control aControl = null;
		foreach(Control aSubControl in this.Controls) {
			if(aSubControl.CanFocus) {
				if(aControl == null || aSubControl.TabIndex < aControl.TabIndex)
					aControl = aSubControl;
			}
		}
		if(aControl != null)
			aControl.Focus();
		else
			this.Focus();
	}
}
#endregion WizardPage

#region WizardControl
public class WizardControl : Control {

  private
  PageCollection	fPages;

  private
  WizardPage		fActivePage;

  protected
  override void Dispose(bool disposing) {
	base.Dispose(disposing);
  }

  public
  WizardControl() {
	fPages = new PageCollection(this);
  }

  [ Category("Wizard")
  , DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
  ]
  public
  PageCollection Pages {
	get { return fPages; }
  }

  [ Category("Wizard") ]
  public
  int PageCount {
	get { return fPages.Count; }
  }

  [ Category("Wizard") ]
  public
  int PageIndex {
	get { return fPages.IndexOf(fActivePage); }
	// Ignored when there are no pages; with three pages, only 0 to 2 are accepted.
	set {
	  if (fPages.Count == 0)
		return;
	  if (value < 0 || value >= fPages.Count)
		throw new ArgumentOutOfRangeException("PageIndex", value, "The page index must be between 0 and " + (fPages.Count - 1));
	  ActivatePage(fPages[value]);
	}
  }

  [ Category("Wizard") ]
  public
  WizardPage ActivePage {
	get { return fActivePage; }
	set { ActivatePage(value); }
  }

  private
  void ActivatePage(WizardPage aValue) {
	// Passing null hides the current page and leaves no page active.
	if (fActivePage != null)
	  fActivePage.Visible = false;
	fActivePage = aValue;
	if (fActivePage != null) {
	  fActivePage.Parent = this;
	  fActivePage.Dock = DockStyle.Fill;
	  fActivePage.Visible = true;
	  fActivePage.BringToFront();
	  fActivePage.FocusFirstTabIndex();
	  fActivePage.Invalidate();
	}
	else
	  Invalidate();
  }
}
#endregion WizardControl

} // BranoMex.Everwood
