/*
 * Produces a fresh XsDateTime each time a registered type activator is asked.
 */
using System;

namespace BranoMex.SDK.Types
{
	[ActivatorAttribute()]
	public class XsDateTime_Activator : ITypeActivator
	{
		#region ITypeActivator Members

		public Object CreateInstance()
		{
			return new XsDateTime();
		}

		#endregion
	}
}
