/*
 * Three license options, numbered 0 to 2.
 */
namespace Addins
{
    public enum LicenseChoice
    {
        Primary,
        Secondary,
        Tertiary
    }
}
