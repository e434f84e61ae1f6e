/*
 * Declares the handler signature for license-dialog events: a LicenseManager sender plus
 * LicenseEventArgs.
 */
namespace Addins
{
    using BranoMex.Everwood;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Diagnostics.CodeAnalysis;

    internal delegate void LicenseDialogHandler(LicenseManager aSender, LicenseEventArgs ea);
}
