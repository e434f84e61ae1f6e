/*
 * File and folder operations behind an interface, so code can be given FileSystem or another
 * implementation. Text can be read as a plain string or as ITextContents carrying its detected
 * encoding, and written back either way.
 */
namespace Addins
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    public interface IFileSystem
    {
        string CombinePath(string part1, string part2);
        bool FolderExists(string folder);
        void CreateFolder(string folder);
        IList<string> GetSubfolders(string folder);
        IList<string> GetSubfolders(string folder, string searchPattern);
        string GetFolderName(string filename);
        string GetSubfolderName(string filename);
        string GetFileName(string path);
        bool FileExists(string filename);
        bool FileIsReparsePoint(string filename);
        IList<string> GetFiles(string folder);
        /// <summary>
        /// In FileSystem this overload searches subfolders too, while the single-argument GetFiles
        /// does not.
        /// </summary>
        IList<string> GetFiles(string folder, string searchPattern);
        string ReadTextFile(string filename);
        /// <summary>
        /// Returns the text paired with the encoding found, for use with WriteTextFileWithEncoding.
        /// </summary>
        ITextContents ReadTextFileWithEncoding(string filename);
        byte[] ReadBinaryFile(string filename);
        /// <summary>
        /// FileSystem writes this overload as ASCII.
        /// </summary>
        void WriteTextFile(string filename, string contents);
        void WriteTextFileWithEncoding(string filename, ITextContents contents);
        void WriteTextFileWithEncoding(string filename, string contents, Encoding encoding);
        void WriteBinaryFile(string filename, byte[] contents);
    }
}
