/*
 * Describes a remote service that holds a settable client channel and message, plus a clone flag,
 * and returns service info as a stream.
 */
namespace BranoMex.SDK
{
    using System.IO;

    public interface IRemoteService
    {
        IClientChannel Channel { get; set; }
        IMessage Message { get; set; }
        bool CloneMessage { get; set; }
        Stream QueryServiceInfo();
    }
}
