/*
 * Sort direction of one column, marked Remotable for the service layer.
 */
using BranoMex.SDK;

namespace BranoMex.DataAbstract.Server
{
    [Remotable]
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum ColumnSortDirection
    {
        Ascending,
        Descending
    }
}
