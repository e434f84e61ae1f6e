/*
 * Editions 0 to 6; IdeServices casts its integer PNO argument here.
 */
namespace Addins
{
    public enum ProductTier
    {
        Basic,
        Standard,
        Professional,
        Enterprise,
        Ultimate,
        Team,
        Developer
    }
}
