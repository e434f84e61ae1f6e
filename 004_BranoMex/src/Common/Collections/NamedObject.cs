namespace BranoMex.Common.Collections
{
  using System;
  using System.Collections.ObjectModel;
  using BranoMex.Common.Xml;

  /// <summary>
  /// An object known by its name; a collection that holds it is told of every rename.
  /// </summary>
  public class NamedObject : INamedObject
  {
    private string fName;
    private INameChangeNotification fNotification;

    public NamedObject() { }

    public NamedObject(string name, INameChangeNotification notification = null)
    {
      fName = name;
      fNotification = notification;
    }

    public virtual string Name
    {
      get { return fName; }
      set
      {
        // The collection is told before fName changes, so when it throws RODuplicateNameException
        // the old name stays. The comparison is ordinal: "a" to "A" still notifies, and an
        // unchanged name does not.
        if (fNotification != null && !string.Equals(fName, value))
          fNotification.OnItemChangeName(this, value);
        fName = value;
      }
    }

    [XmlSkip]
    internal INameChangeNotification NameChangeNotification
    {
      get { return fNotification; }
      set { fNotification = value; }
    }

    public override string ToString()
    {
      return fName;
    }
  }

  /// <summary>
  /// A list of named objects, found by name (case-insensitively when asked). Two items never share
  /// a name.
  /// </summary>
  public class NamedObjectCollection<TItem> : Collection<TItem>, INameChangeNotification
    where TItem : class, INamedObject
  {
    private readonly StringComparison fComparison;

    public NamedObjectCollection() : this(false) { }

    public NamedObjectCollection(bool caseInsensitive)
    {
      fComparison = caseInsensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
    }

    /// <summary>
    /// This is a linear scan, and the first match wins. A null name matches an item whose Name is
    /// null.
    /// </summary>
    public int IndexOfName(string name)
    {
      for (int i = 0; i < Count; i++)
        if (string.Equals(this[i].Name, name, fComparison))
          return i;
      return -1;
    }

    public TItem FindItem(string name)
    {
      int index = IndexOfName(name);
      return index < 0 ? null : this[index];
    }

    public bool FindItem(string name, out TItem item)
    {
      item = FindItem(name);
      return item != null;
    }

    public bool Contains(string name)
    {
      return IndexOfName(name) >= 0;
    }

    /// <summary>
    /// Throws when no item has that name.
    /// </summary>
    public TItem ItemByName(string name)
    {
      TItem result = FindItem(name);
      if (result == null)
        throw new ROException("Item {0} not found", new object[] { name });
      return result;
    }

    public TItem this[string name]
    {
      get { return ItemByName(name); }
    }

    protected override void InsertItem(int index, TItem item)
    {
      // Items with a null name are not checked, so several unnamed items may be held. The item is
      // attached only after the base insert succeeds.
      if (item.Name != null && Contains(item.Name))
        throw new RODuplicateNameException("Duplicate name: {0}", new object[] { item.Name });
      base.InsertItem(index, item);
      if (item is NamedObject)
        (item as NamedObject).NameChangeNotification = this;
    }

    protected override void SetItem(int index, TItem item)
    {
      // Putting an item with the same name back into its own slot is allowed; only a clash with
      // another index throws.
      int other = item.Name != null ? IndexOfName(item.Name) : -1;
      if (other >= 0 && other != index)
        throw new RODuplicateNameException("Duplicate name: {0}", new object[] { item.Name });
      base.SetItem(index, item);
      if (item is NamedObject)
        (item as NamedObject).NameChangeNotification = this;
    }

    protected override void RemoveItem(int index)
    {
      // The item is detached first, so after removal it can be renamed without this collection
      // objecting.
      if (this[index] is NamedObject)
        (this[index] as NamedObject).NameChangeNotification = null;
      base.RemoveItem(index);
    }

    public virtual void OnItemChangeName(INamedObject item, string newName)
    {
      // If the only match is the item itself, the rename passes. For example, "Item" to "ITEM" in
      // a case-insensitive collection finds the item itself.
      int other = IndexOfName(newName);
      if (other >= 0 && !ReferenceEquals(this[other], item))
        throw new RODuplicateNameException("Duplicate name: {0}", new object[] { newName });
    }
  }
}
