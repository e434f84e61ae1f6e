/*
 * Transfer event data adding Total, a long value set once at construction beside the inherited
 * direction.
 */
namespace BranoMex.SDK
{
	public class TransferStartEventArgs : TransferEventArgs
	{
    private readonly long fTotal;
    public TransferStartEventArgs(TransferDirection direction, long total) : base(direction)
    {
      fTotal = total;
    }


    public long Total
    {
      get { return fTotal; }
    }
	}
}
