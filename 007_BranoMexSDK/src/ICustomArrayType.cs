/*
 * An array type that is also an IList, naming its element type and offering hooks before and after
 * reading and writing.
 */
using System;
using System.Collections;

namespace BranoMex.SDK
{
	public interface ICustomArrayType : IArrayType, IList
	{
		string ElementTypeName { get; }
		Type ElementType { get; }
		void BeforeReadArray();
		void AfterReadArray();
		void BeforeWriteArray();
		void AfterWriteArray();
	}
}
