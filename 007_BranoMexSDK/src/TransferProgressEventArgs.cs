/*
 * Transfer event data adding Current, a long value fixed at construction beside the inherited
 * direction.
 */
namespace BranoMex.SDK
{
	public class TransferProgressEventArgs : TransferEventArgs
	{
    private readonly long fCurrent;
    public TransferProgressEventArgs(TransferDirection direction, long current) : base(direction)
    {
      fCurrent = current;
    }


    public long Current
    {
      get { return fCurrent; }
    }
	}
}
