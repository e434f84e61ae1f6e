/*
 * Delegate signature with no parameters for clearing a queue-processing flag.
 */
namespace BranoMex.SDK.Server
{
    internal delegate void SuperTcpEventClearQueueProcessingFlagDelegate();
}
