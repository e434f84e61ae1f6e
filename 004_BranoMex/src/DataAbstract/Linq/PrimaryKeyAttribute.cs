/*
 * Marker attribute carrying no values, applicable to properties only.
 */
namespace BranoMex.DataAbstract.Linq
{
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class PrimaryKeyAttribute : System.Attribute
    {
    }
}
