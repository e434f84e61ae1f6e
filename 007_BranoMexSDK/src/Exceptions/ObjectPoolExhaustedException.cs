/*
 * Server exception for an exhausted object pool. The first two constructors pass fromServer false;
 * only the last one lets callers set it.
 */
using System;

using BranoMex.SDK.Types;

namespace BranoMex.SDK.Exceptions
{
	[Remotable]
	public class ObjectPoolExhaustedException : ServerException
	{
		const string MESSAGE = "Object pool exhausted";

		public ObjectPoolExhaustedException()
			: this( MESSAGE, false )
		{ }

		public ObjectPoolExhaustedException( string message )
			: this( message, false )
		{ }

		public ObjectPoolExhaustedException( string message, bool fromServer )
			: base( message, fromServer )
		{ }
	}
}
