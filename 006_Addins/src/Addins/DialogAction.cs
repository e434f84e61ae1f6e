/*
 * Actions a dialog can end with; with no explicit values they number 0 (Cancel) to 4 (Import).
 */
namespace Addins
{
    using BranoMex.Everwood;
    using System.Web;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Microsoft.Win32;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Cryptography;
    using System.Runtime.CompilerServices;

    internal enum DialogAction
    {
        Cancel,
        Confirm,
        Retry,
        Download,
        Import
    }
}
