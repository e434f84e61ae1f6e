namespace BranoMex.SDK
{
	/// <summary>
	/// Base class for TransferStart, TransferProgress and TransferEnd Event Args
	/// </summary>
	public abstract class TransferEventArgs : System.EventArgs
	{
    private readonly TransferDirection fDirection;
    /// <summary>
    /// Protected so only the start, progress and end notices can supply the direction shared by all
    /// three.
    /// </summary>
    protected TransferEventArgs(TransferDirection direction)
    {
      fDirection = direction;
    }


    public TransferDirection TransferDirection
    {
      get { return fDirection; }
    }
	}
}
