/*
 * Returns a new DefaultServiceActivator for the given type on every call.
 */
using System;

namespace BranoMex.SDK.Server.CodeFirst
{
	static class ServiceActivatorFactory
	{
		public static IServiceActivator Create(Type type)
		{
			return new DefaultServiceActivator(type);
		}
	}
}
