/*
 * Declares an activator for MultiDbLoginServiceV5 that the SDK can find by its ActivatorAttribute;
 * requesting an instance through it always fails with a setup error.
 */
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.DataAbstract;

namespace BranoMex.DataAbstract.Server
{
	[BranoMex.SDK.ActivatorAttribute()]
	[System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
	public class MultiDbLoginServiceV5_Activator : BranoMex.SDK.Server.IServiceActivator
	{

		public MultiDbLoginServiceV5_Activator() : base()
		{
		}

		public virtual BranoMex.SDK.IROService CreateInstance()
		{
			// The service is treated as abstract here, so every activation attempt throws
			// ServerSetupException.
			throw new global::BranoMex.SDK.Exceptions.ServerSetupException("Cannot activate abstract entity MultiDbLoginServiceV5");
		}
	}
}
