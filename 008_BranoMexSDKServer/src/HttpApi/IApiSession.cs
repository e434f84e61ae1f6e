/*
 * Declares a session whose Guid identifier can be read and set.
 */
using BranoMex.SDK.Server;
using Message = BranoMex.SDK.Message;

using System;

namespace BranoMex.SDK.Server.HttpApi
{
    public interface IApiSession
    {
        Guid SessionId { get; set; }
    }
}
