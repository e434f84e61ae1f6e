/*
 * A cloneable channel that sends messages either synchronously or asynchronously, to a target set
 * as a Uri or as a string.
 */
using System;

namespace BranoMex.SDK
{
	public interface IClientChannel : ICloneable, IChannel
	{
	    void Dispatch(IMessage iMessage);	
		IClientAsyncResult AsyncDispatch(IMessage message,AsyncCallback callback,object userData);
		Uri TargetUri { get; set;}
		string TargetUrl { get; set;}
	}
}
