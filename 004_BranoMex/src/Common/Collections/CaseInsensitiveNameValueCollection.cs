/*
 * Keeps names upper-cased with the invariant culture whenever they go in through Add, so names
 * that differ only by letter case end up in one entry. Only Add is overridden. Lookups through the
 * indexer or Get pass the name on unchanged, so they depend on the comparer given to the base
 * constructor.
 */
namespace BranoMex.Common.Collections
{
  using System.Collections;
  using System.Collections.Specialized;
  using System.Runtime.Serialization;
  using System.Globalization;

  public class CaseInsensitiveNameValueCollection : NameValueCollection
  {
    #region Public Methods

    /// <summary>
    /// A null aName throws NullReferenceException at ToUpper. Example: Add("key", "a") followed by
    /// Add("Key", "b") both store under "KEY", and NameValueCollection.Add appends the second
    /// value, so Get("KEY") returns "a,b".
    /// </summary>
    public override void Add(string aName, string aValue)
    {
      base.Add(aName.ToUpper(CultureInfo.InvariantCulture), aValue);
    }

    #endregion

    #region Construction / Destruction

    /// <summary>
    /// The constructors only forward to NameValueCollection and change no names themselves.
    /// </summary>
    public CaseInsensitiveNameValueCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
    public CaseInsensitiveNameValueCollection(int capacity, IHashCodeProvider hashProvider, IComparer comparer) : base(capacity, hashProvider, comparer) { }
    public CaseInsensitiveNameValueCollection(int capacity, NameValueCollection col) : base(capacity, col) { }
    public CaseInsensitiveNameValueCollection(int capacity, IEqualityComparer equalityComparer) : base(capacity, equalityComparer) { }
    public CaseInsensitiveNameValueCollection(IEqualityComparer equalityComparer) : base(equalityComparer) { }
    public CaseInsensitiveNameValueCollection(int capacity) : base(capacity) { }
    public CaseInsensitiveNameValueCollection(IHashCodeProvider hashProvider, IComparer comparer) : base(hashProvider, comparer) { }
    public CaseInsensitiveNameValueCollection(NameValueCollection col) : base(col) { }
    public CaseInsensitiveNameValueCollection() { }

    #endregion

  }
}
