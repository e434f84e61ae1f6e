/*
 * Text paired with the encoding it was read with or is to be written with.
 */
namespace Addins
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    public interface ITextContents
    {
        string Contents { get; }
        Encoding Encoding { get; }
    }
}
