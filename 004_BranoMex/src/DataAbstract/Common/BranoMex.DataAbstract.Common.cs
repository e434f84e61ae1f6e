/*
 * Declares a marker attribute that carries no data of its own.
 */
using System;

namespace BranoMex.DataAbstract.Common
{
	public class UniqueValueAttribute : Attribute
	{
		public UniqueValueAttribute()
		{
		}
	}
}
