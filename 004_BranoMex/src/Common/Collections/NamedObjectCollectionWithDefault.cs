/*
 * Keeps at most one item flagged Default. Each inserted item is registered with the collection as
 * its IDefaultChangeNotification. When an item turns default, its setter calls back into
 * SetDefaultItem, which clears the previous default. fChanging, exposed as Changing, stops those
 * setters from calling back again while the collection itself flips the flags.
 */
namespace BranoMex.Common.Collections
{
  #region Using directives

  using BranoMex.Common;

  #endregion

  public class NamedObjectCollectionWithDefault<TItem> :
    NamedObjectCollection<TItem>,
    IDefaultChangeNotification
    where TItem : class, IObjectWithDefault, INamedObject
  {
    #region Private Fields

    /// <summary>
    /// True only inside SetDefaultItem.
    /// </summary>
    private bool fChanging = false;

    #endregion

    #region Protected Methods

    protected override void InsertItem(int index, TItem item)
    {
      // Set before the insert. If the item is already default, NamedObjectWithDefault re-applies
      // Default through this collection, so the old default is cleared and the new item takes
      // over.
      item.DefaultChangeNotification = this;

      base.InsertItem(index, item);

      // Example: add A to an empty collection and A becomes default. Add B after it and B stays
      // non-default.
      if (DefaultItem == null)
      {
        item.Default = true;
      }
    }

    protected override void RemoveItem(int index)
    {
      IObjectWithDefault itemToRemove = this[index];
      // Detaching leaves the item's own flag as it was, so the read below still sees whether it
      // was the default.
      itemToRemove.DefaultChangeNotification = null;

      bool wasDefault = this[index].Default;

      base.RemoveItem(index);

      // Example: removing default A from [A*, B, C] makes B the default. Removing the last item
      // leaves no default.
      if (wasDefault && (Count > 0))
      {
        SetDefaultItem(this[0]);
      }
    }

    protected virtual void SetDefaultItem(IObjectWithDefault item)
    {
      // The finally block resets the guard even if a Default setter throws.
      fChanging = true;
      try
      {
        IObjectWithDefault lastDefaultItem = DefaultItem;

        if (lastDefaultItem != null)
        {
          lastDefaultItem.Default = false;
        }

        item.Default = true;
      }
      finally
      {
        fChanging = false;
      }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// A linear scan that returns the first item flagged default, or null when none is flagged or
    /// the collection is empty.
    /// </summary>
    public IObjectWithDefault DefaultItem
    {
      get
      {
        for (int i = 0; i < Count; i++)
        {
          if (this[i].Default)
          {
            return this[i];
          }
        }
        return null;
      }
    }

    #endregion

    #region IDefaultChangeNotification Members

    void IDefaultChangeNotification.SetDefaultItem(IObjectWithDefault item)
    {
      SetDefaultItem(item);
    }

    public bool Changing
    {
      get { return fChanging; }
    }

    #endregion

    #region Construction / Destruction

    public NamedObjectCollectionWithDefault() { }
    public NamedObjectCollectionWithDefault(bool caseInsensitive) : base(caseInsensitive) { }

    #endregion
  }
}
