/*
 * Declares three parameter-handling modes; ByName comes first, so it is the default value.
 */
namespace BranoMex.DataAbstract.Server
{
    public enum ParameterHandling
    {
        ByName,
        Sequential,
        SequentialWithName
    }
}
