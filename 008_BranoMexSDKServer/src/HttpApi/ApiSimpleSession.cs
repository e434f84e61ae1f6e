/*
 * Holds a session's GUID; it can be reassigned after construction.
 */
using System;

namespace BranoMex.SDK.Server.HttpApi
{
	internal sealed class ApiSimpleSession : IApiSession
	{
		public ApiSimpleSession(Guid sessionId)
		{
			SessionId = sessionId;
		}

		public Guid SessionId { get; set; }
	}
}
