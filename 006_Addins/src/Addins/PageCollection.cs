using System.Collections;
using System.Windows.Forms;

namespace Addins
{
  public class PageCollection : CollectionBase
  {
    public PageCollection(WizardControl aParent)
    {
      fParent = aParent;
    }

    public bool Contains(WizardPage aValue)
    {
      return List.Contains(aValue);
    }

    public void Remove(WizardPage aValue)
    {
      List.Remove(aValue);
    }

    public int IndexOf(WizardPage aValue)
    {
      return List.IndexOf(aValue);
    }

    public void Insert(int aIndex, WizardPage aValue)
    {
      List.Insert(aIndex, aValue);
    }

    public void AddRange(IList aCollection)
    {
      // Each item is cast, so a non-WizardPage throws, leaving earlier items added.
      for (int lIndex = 0; lIndex < aCollection.Count; lIndex++)
        Add((WizardPage)aCollection[lIndex]);
    }

    public int Add(WizardPage aValue)
    {
      return List.Add(aValue);
    }

    public WizardPage this[int aIndex]
    {
      get
      {
        return ((WizardPage)(List[aIndex]));
      }
      set
      {
        List[aIndex] = value;
      }
    }

    public WizardControl GetOwner()
    {
      return fParent;
    }

    protected override void OnRemoveComplete(int index, object value)
    {
      base.OnRemoveComplete(index, value);
      // Activates the page that moved into the removed slot, or the new last page. Once empty, -1
      // is passed and ignored, so the removed page stays active.
      if (index < InnerList.Count)
        fParent.ActivePageIndex = index;
      else
        fParent.ActivePageIndex = InnerList.Count - 1;
    }

    protected override void OnInsertComplete(int index, object value)
    {
      base.OnInsertComplete(index, value);
      // Holds only when the inserted page is itself the active page, so inserts elsewhere keep the
      // selection. With no active page the inserted one is activated.
      if (fParent.ActivePageIndex == index || fParent.ActivePage == null)
        if (index < InnerList.Count)
          fParent.ActivePageIndex = index;
        else
          fParent.ActivePageIndex = InnerList.Count - 1;
    }

    private WizardControl fParent;
  }
}
