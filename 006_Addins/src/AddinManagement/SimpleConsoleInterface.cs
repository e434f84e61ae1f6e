using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Collections;

namespace AddinManagement {
	[System.ComponentModel.ToolboxItem(false)]
	public class FocusablePanel : Panel
	{
		public FocusablePanel() : base() { }

		/// <summary>
		/// Focuses the focusable child with the lowest TabIndex. With no such child, the panel
		/// itself takes focus.
		/// </summary>
		public void FocusFirstControl() {
			Control c = null;
			foreach(Control d in Controls) {
				if (d.CanFocus && (c == null || d.TabIndex < c.TabIndex))
				c = d;
			}
			if (c != null)
				c.Focus();
			else
				base.Focus();
		}
	}

	/// <summary>
	/// Typed list of wizard pages that keeps the owner's current page index in step with insertions
	/// and removals.
	/// </summary>
	public class PanelCollection : CollectionBase {
		private WizardView owner;

		public PanelCollection(WizardView owner) => this.owner = owner;

		public bool Contains(FocusablePanel value) { 
			return List.Contains(value);
		}

		public void Remove(FocusablePanel value) {
			List.Remove(value);
		}

		public int IndexOf(FocusablePanel value) {
			return List.IndexOf(value);
		}

		public void Insert(int index, FocusablePanel value) {
			List.Insert(index, value);
		}

		/// <summary>
		/// Each item must be a FocusablePanel, otherwise the cast throws partway through and
		/// earlier items stay added.
		/// </summary>
		public void AddRange(System.Collections.IList value) {
			for (var index = 0; index < value.Count; index++) {
				Add((FocusablePanel)value[index]);
			}
		}

		public int Add(FocusablePanel value) {
			return List.Add(value);
		}

		protected override void OnRemoveComplete(int index, object value) {
			base.OnRemoveComplete(index, value);
			// After a removal the owner shows the page that moved into the removed slot, or the new
			// last page when the last one was removed.
			if (index < InnerList.Count)
				owner.PageIndex = index;
			else
				owner.PageIndex = InnerList.Count - 1;
		}

		protected override void OnInsertComplete(int index, object value) {
			base.OnInsertComplete(index, value);
			// When a page is inserted at the current index, the index is reassigned so the owner
			// refreshes to the new page, clamped to the last valid index. With no current page the
			// inserted one is shown.
			if (owner.PageIndex == index || owner.CurrentPage == null) {
				if (index < InnerList.Count)
					owner.PageIndex = index;
				else
					owner.PageIndex = InnerList.Count - 1;
			}
		}

		public WizardView Owner() => owner;

		public FocusablePanel this[int index] {
			get { return (FocusablePanel)List[index]; }
			set { List[index] = value; }
		}
	}
}
