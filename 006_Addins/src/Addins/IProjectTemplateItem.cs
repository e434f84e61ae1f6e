/*
 * Describes project items as a kind, path and name, with a binary variant that also carries the
 * item's bytes.
 */
namespace Addins
{
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Web;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using BranoMex.Everwood;

    public enum ItemKind
    {
        Folder,
        /// <summary>
        /// File is numbered 10, not 1, so the two kinds are 0 and 10.
        /// </summary>
        File = 10
    }

    public interface IProjectItem
    {
        ItemKind ItemType { get; }
        string Path { get; }
        string Name { get; }
    }

    public interface IBinaryProjectItem : IProjectItem
    {
        byte[] Contents { get; }
    }
}
