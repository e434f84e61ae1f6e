/*
 * Gives each ObjectWithKey a process-wide int from KeyGenerator at construction.
 * ObjectKeyedCollection looks items up by that int's string form.
 */
namespace BranoMex.Common.Collections
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;

  public class ObjectWithKey : IObjectWithKey
  {
    #region Private Fields

    private readonly int fKey;

    #endregion

    #region Construction / Destruction

    public ObjectWithKey()
    {
      fKey = KeyGenerator.GetNextKey();
    }

    #endregion

    #region Public Properties

    public int Key
    {
      get { return fKey; }
    }

    #endregion
  }

  internal static class KeyGenerator
  {
    private static int fCurrentKey = 0;

    #region Public Methods

    public static int GetNextKey()
    {
      // Interlocked gives concurrent constructors distinct keys. The first key is 1, and after
      // int.MaxValue the counter wraps to int.MinValue.
      return System.Threading.Interlocked.Increment(ref fCurrentKey);
    }

    #endregion
  }

  public class ObjectKeyedCollection<TItem> : KeyedCollection<string, TItem> where TItem : IObjectWithKey
  {
    #region Protected Methods

    protected override string GetKeyForItem(TItem item)
    {
      // Example: key 42 is stored as "42".
      return item.Key.ToString();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Convert.ToString(int) and int.ToString() both format with the current culture, so
    /// FindItem(42) matches the "42" produced by GetKeyForItem.
    /// </summary>
    public TItem FindItem(int key)
    {
      // The keyed indexer searches the items while no dictionary exists yet, and a missing key
      // throws KeyNotFoundException.
      return this[Convert.ToString(key)];
    }

    #endregion

    #region Construction / Destruction

    public ObjectKeyedCollection(IEqualityComparer<string> comparer, int dictionaryCreationThreshold) : base(comparer, dictionaryCreationThreshold) { }
    public ObjectKeyedCollection(IEqualityComparer<string> comparer) : base(comparer) { }
    public ObjectKeyedCollection() { }

    #endregion
  }
}
