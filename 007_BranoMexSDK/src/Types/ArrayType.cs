using System;
using System.Collections.Generic;

namespace BranoMex.SDK.Types
{
	[Serializable()]
	public abstract class ArrayType<T> : List<T>, IArrayType
	{
		/// <summary>
		/// This function should be overriden in complex arrays which need to store Attributes too (e.g. Soap Arrays)
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public virtual string GetAttributeName(int index)
		{
			// Plain arrays carry no attributes, so the base returns null here and 0 from
			// GetAttributeCount.
			return null;
		}

		/// <summary>
		/// This function should be overriden in complex arrays which need to store Attributes too (e.g. Soap Arrays)
		/// </summary>
		/// <returns></returns>
		public virtual int GetAttributeCount()
		{
			return 0;
		}

		/// <summary>
		/// This function should be overriden in complex arrays which need to store Attributes too (e.g. Soap Arrays)
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public virtual string GetAttributeValue(int index)
		{
			return null;
		}

		/// <summary>
		/// This function allows to store ArrayType elements as a "collection" if support for it in the serializer 
		/// </summary>
		/// <param name="serializer"></param>
		public virtual void WriteGeneric(Serializer serializer)
		{
			// The serializer receives the whole list, so subclasses that keep attributes must
			// override this to write them as well.
			serializer.WriteObjectData(this);
		}

		/// <summary>
		/// This function allows to retrieve ArrayType elements as a "collection" if support for it in the serializer 
		/// </summary>
		/// <param name="serializer"></param>
		public virtual void ReadGeneric(Serializer serializer)
		{
			// Reads items into this same instance; any items it already holds are not cleared
			// here.
			serializer.ReadObjectData(this);
		}

		protected ArrayType(IEnumerable<T> collection)
			: base(collection)
		{ }

		protected ArrayType(int capacity)
			:base(capacity)
		{ }

		protected ArrayType()
			:base()
		{ }
	}
}
