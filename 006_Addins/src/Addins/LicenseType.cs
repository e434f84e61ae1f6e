/*
 * Kind of license found. Error is 0, the default; IdeServices treats anything but Full as a trial.
 */
namespace Addins
{
    using BranoMex.Everwood;
    using System.Security.Cryptography;
    using System.Xml.Serialization;
    using System.Windows.Forms;
    using System.Web;
    using System.Runtime.CompilerServices;
    using System.Diagnostics.CodeAnalysis;

    internal enum LicenseType
    {
        Error,
        Full,
        Trial
    }
}
