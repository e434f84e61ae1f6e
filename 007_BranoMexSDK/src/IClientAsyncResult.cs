/*
 * An IAsyncResult that is also disposable and exposes the message involved.
 */
using System;

namespace BranoMex.SDK
{
	public interface IClientAsyncResult : System.IAsyncResult, IDisposable
	{
		IMessage Message { get; }
	}
}
