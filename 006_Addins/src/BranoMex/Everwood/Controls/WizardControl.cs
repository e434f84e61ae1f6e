/*
 * Keeps a list of panels in a host control and shows one at a time. Both PageIndex and ActivePage
 * route through ActivatePage, which hides the old page and then parents, docks, shows and focuses
 * the new one. The collection's insert and remove hooks write the parent's PageIndex so that a
 * page stays active as the list changes. Only the active page is stored; its index is looked up in
 * the collection on each read.
 */
namespace BranoMex.Everwood.Controls
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

#region Page
	
	public class PageCollection : System.Collections.CollectionBase
	{
		WizardControl fParent;
		
		public WizardControl Parent
		{
			get { return fParent; }
		}
		
		public PageCollection(WizardControl aParent)
		{
			fParent = aParent;
		}

		public WizardPage this[int i]
		{
			get
			{
				return (WizardPage)List[i];
			}
			set
			{
				List[i] = value;
			}
		}

		public bool Contains(WizardPage aPage)
		{
			return List.Contains( aPage );
		}

		public void Remove(WizardPage aPage)
		{
			List.Remove(aPage);
		}

		public int IndexOf(WizardPage aPage)
		{
			return List.IndexOf(aPage);
		}

		public void Insert(int Idx, WizardPage aPage)
		{
			List.Insert(Idx, aPage);
		}

		public void AddRange(IList aPages)
		{
			for (int i = 0; i < aPages.Count; i++)
				Add((WizardPage)aPages[i]);
		}

		public int Add(WizardPage aPage)
		{
			return List.Add(aPage);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			base.OnRemoveComplete(index, value);
			// After a removal, the page that moved into the freed slot becomes active. For
			// example, removing index 2 from three pages leaves Count 2, so index 1 is chosen.
			// When the list becomes empty, Count - 1 is -1, but the PageIndex setter returns at
			// once for an empty collection.
			if (index < InnerList.Count)
				fParent.PageIndex = index;
			else
				fParent.PageIndex = InnerList.Count - 1;
		}

		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete(index, value);
			// PageIndex equals index only when the inserted page is itself the active one; it is
			// then activated again to parent and show it. With no active page the inserted one is activated.
			if (fParent.PageIndex == index || fParent.ActivePage == null)
			{
				if (index < InnerList.Count)
					fParent.PageIndex = index;
				else
					fParent.PageIndex = InnerList.Count - 1;
			}
		}

	}
	
	[ToolboxItem(false)]
	public class WizardPage : Panel {
		public WizardPage()
		{
		
		}

		/// <summary>
		/// Focuses the focusable child with the lowest TabIndex. Because the test is a strict
		/// '&lt;', a tie keeps the child that comes first in Controls. With no focusable child, the
		/// page takes focus itself.
		/// </summary>
		public void FocusFirstTabIndex()
		{
			Control ctrl = null;
			foreach ( Control c in Controls ) {
				if ( c.CanFocus ) {
					if ( ctrl == null || c.TabIndex < ctrl.TabIndex ) ctrl = c;
				}
			}
			if ( ctrl != null ) ctrl.Focus();
			else Focus();
		}
	}


#endregion Page

	
	public class WizardControl : Control
	{
		PageCollection fPages;
		WizardPage fActivePage;

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public WizardControl()
		{
			fPages = new PageCollection(this);
		}

		
		[Category("Wizard")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public PageCollection Pages {
			get {
				return fPages;
			}
		}

		[Category("Wizard")]
		public int PageCount 
		{
			get { return fPages.Count; }
		}
		
		[Category("Wizard")]
		public int PageIndex 
		{
			// This is -1 when no page is active or the active page is not in Pages.
			get { return fPages.IndexOf(fActivePage); }
			set 
			{
				// Any value is ignored on an empty collection, so no exception is thrown.
				if ( fPages.Count == 0 ) return;
				if (value < 0 || value >= fPages.Count)
					throw new ArgumentOutOfRangeException("PageIndex", value, "The page index must be between 0 and " + (fPages.Count - 1).ToString());
				ActivatePage(fPages[value]);
			}
		}

		[Category("Wizard")]
		public WizardPage ActivePage 
		{
			get { return fActivePage; }
			set { ActivatePage(value); }
		}

		/// <summary>
		/// The old page is hidden before the reference changes. Pages that were shown before stay
		/// children of the control, hidden, and BringToFront puts the new one above them. A null
		/// value leaves no page shown and repaints the control itself.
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
				fActivePage.FocusFirstTabIndex();
				fActivePage.Invalidate();
			}
			else
				Invalidate();
		}

	}

}
