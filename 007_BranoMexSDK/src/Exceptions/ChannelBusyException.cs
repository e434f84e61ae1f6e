/*
 * Plain exception whose message is passed unchanged to System.Exception.
 */
namespace BranoMex.SDK.Exceptions
{
	public class ChannelBusyException : System.Exception
	{
    public ChannelBusyException(string message) : base(message)
    {
    }
	}
}
