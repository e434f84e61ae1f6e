/*
 * Stores a fixed row and column pair, exposed through read-only properties.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
  //----------------------------------------------------------
  public class SourcePosition
  {
    //------------------------------------------------------
    private readonly int row;

    //------------------------------------------------------
    private readonly int column;

    //------------------------------------------------------
    public SourcePosition(int row, int column)
    {
      // No range check is made, so zero, negative or any other int values are kept as given.
      this.row = row;
      this.column = column;
    }

    //------------------------------------------------------
    public int Row => row;

    //------------------------------------------------------
    public int Column => column;
  }
}
