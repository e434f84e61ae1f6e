/*
 * Outcomes of a license check. Values are set explicitly, so each name keeps the same integer when
 * cast to or from int.
 */
namespace Addins
{
    using BranoMex.Everwood;
    using BranoMex.Everwood.Live;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Diagnostics.CodeAnalysis;

    internal enum LicenseStatus
    {
        TrialActive = 0,
        TrialExpired = 1,
        FileExpired = 2,
        SubExpired = 3,
        BetaLicenseRequired = 4,
        ReleaseLicenseRequired = 5,
        Missing = 6,
        BetaExpired = 7
    }
}
