/*
 * Base for generated interface proxies: each emitted interface method packs its arguments and
 * calls TryInvoke, which a subclass must implement.
 */
using System;

namespace BranoMex.SDK.Server.CodeFirst
{
	public abstract class InterfaceProxy : IDisposable
	{
		protected abstract bool TryInvoke(Type interfaceType, string name, object[] args);

		protected InterfaceProxy()
		{
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~InterfaceProxy()
		{
			Dispose(false);
		}
	}
}
