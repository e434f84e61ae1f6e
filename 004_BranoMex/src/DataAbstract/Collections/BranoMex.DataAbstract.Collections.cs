/*
 * Provides a NameValueCollection whose Add upper-cases each key with the invariant culture before
 * storing it; every constructor passes its arguments unchanged to the matching base constructor.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using System.Globalization;

namespace BranoMex.DataAbstract.Collections
{
	public class CaseInsensitiveNameValueCollection : NameValueCollection
	{
		/// <summary>
		/// A name such as "Id" is stored as "ID"; a null name throws NullReferenceException from
		/// ToUpper before the base Add runs.
		/// </summary>
		public override void Add(string aName, string aValue)
		{
			base.Add(aName.ToUpper(CultureInfo.InvariantCulture), aValue);
		}
    public CaseInsensitiveNameValueCollection()
    {
    }
    public CaseInsensitiveNameValueCollection(int capacity) : base(capacity)
    {
    }
    public CaseInsensitiveNameValueCollection(NameValueCollection col) : base(col)
    {
    }
    public CaseInsensitiveNameValueCollection(int capacity, NameValueCollection col) : base(capacity, col)
    {
    }
    public CaseInsensitiveNameValueCollection(IEqualityComparer equalityComparer) : base(equalityComparer)
    {
    }
    public CaseInsensitiveNameValueCollection(int capacity, IEqualityComparer equalityComparer) : base(capacity, equalityComparer)
    {
    }
    public CaseInsensitiveNameValueCollection(IHashCodeProvider hashProvider, IComparer comparer) : base(hashProvider, comparer)
    {
    }
    public CaseInsensitiveNameValueCollection(int capacity, IHashCodeProvider hashProvider, IComparer comparer) : base(capacity, hashProvider, comparer)
    {
    }
    public CaseInsensitiveNameValueCollection(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
	}
}
