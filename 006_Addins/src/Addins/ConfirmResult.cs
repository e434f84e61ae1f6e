/*
 * Three possible answers to a confirmation: accept, decline, or run the check again.
 */
namespace Addins
{
    using BranoMex.Everwood;
    using System.Windows.Forms;
    using System.Runtime.CompilerServices;
    using System.Diagnostics.CodeAnalysis;

    internal enum ConfirmResult
    {
        Yes,
        No,
        ReCheck
    }
}
