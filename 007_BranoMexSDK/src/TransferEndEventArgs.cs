/*
 * Adds nothing to TransferEventArgs; it carries only the transfer direction.
 */
namespace BranoMex.SDK
{
	public class TransferEndEventArgs : TransferEventArgs
	{
		public TransferEndEventArgs(TransferDirection direction) : base(direction)
		{
    }
	}
}
