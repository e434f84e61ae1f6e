/*
 * Presents the rows of a SimpleDataResult as a read-only, fixed-size list of SimpleDataRowWrapper,
 * so the serializer can write them as an array of UTF-8 string arrays. Each index access builds a
 * new wrapper over this result and position, and the mutating members have no effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BranoMex.DataAbstract;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
	public class SimpleDataResultEx : SimpleDataResult, IList, IList<SimpleDataRowWrapper>, ICustomArrayType
	{
		public new SimpleDataRowWrapper this[int index]
		{
			// A new wrapper is created on every read, and assignments through either indexer are
			// ignored.
			get { return new SimpleDataRowWrapper(this, index); }
			set {  }
		}

		object IList.this[int index]
		{
			get { return this[index]; }
			set { }
		}


		public override void WriteComplex(Serializer aSerializer)
		{
			// The table name is written before the rows, and each row is streamed as a UTF-8
			// string array element.
			aSerializer.WriteUtf8String("Table", TableName);
			aSerializer.WriteGenericArray("Rows", this, StreamingFormat.Utf8String);
		}

		// The rows carry no attributes, like a plain array.
		public string GetAttributeName(int index)
		{
			return null;
		}

		public int GetAttributeCount()
		{
			return 0;
		}

		public string GetAttributeValue(int index)
		{
			return null;
		}

		public Type ElementType
		{
			get { return typeof(String[]); }
		}

		public string ElementTypeName
		{
			get { return "Utf8StringArray"; }
		}

		public int Count
		{
			// The row count comes straight from the underlying Data array, and enumeration walks
			// indices 0 to Count-1.
			get { return this.Data.Length; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		public bool IsFixedSize
		{
			get { return true; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		public int IndexOf(SimpleDataRowWrapper item)
		{
			return 0;
		}

		public int IndexOf(object value)
		{
			return 0;
		}

		public void Insert(int index, SimpleDataRowWrapper item)
		{
		}

		public void Insert(int index, object value)
		{
		}

		public void Add(SimpleDataRowWrapper item)
		{
		}

		public int Add(object value)
		{
			return 0;
		}

		public bool Remove(SimpleDataRowWrapper item)
		{
			return false;
		}

		public void Remove(object value)
		{
		}

		public bool Contains(SimpleDataRowWrapper item)
		{
			return false;
		}

		public bool Contains(object value)
		{
			return false;
		}

		public void CopyTo(SimpleDataRowWrapper[] array, int arrayIndex)
		{
		}

		public void CopyTo(Array array, int index)
		{
		}

		public IEnumerator<SimpleDataRowWrapper> GetEnumerator()
		{
			for (int i = 0; i < this.Count; i++)
				yield return this[i];
		} 

		public virtual IEnumerator GetEnumerator2()
		{
			return this.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// Non-generic enumeration goes through the virtual GetEnumerator2, so a subclass can
			// replace it without touching the generic enumerator.
			return GetEnumerator2();
		}

		public void Clear()
		{
		}

		public void RemoveAt(int index)
		{
		}

		public void BeforeReadArray()
		{
		}

		public void AfterReadArray()
		{
		}

		public void BeforeWriteArray()
		{
		}

		public void AfterWriteArray()
		{
		}
	}
}
