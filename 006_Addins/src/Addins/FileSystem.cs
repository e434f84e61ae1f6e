/*
 * Implements IFileSystem as thin wrappers over System.IO's Path, Directory and File.
 * ReadTextFileWithEncoding detects a UTF-8 byte-order mark and reports the encoding it found, so
 * the caller can write the text back the same way through WriteTextFileWithEncoding. The mark's
 * bytes are computed once in the constructor and reused for every read.
 */
namespace Addins
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class FileSystem : IFileSystem
    {
        /// <summary>
        /// The UTF-8 byte-order mark, three bytes, compared against the start of each file read by
        /// ReadTextFileWithEncoding.
        /// </summary>
        private readonly byte[] fPreamble;
        private readonly int fPreambleLength;

        public FileSystem()
        {
            fPreamble = new UTF8Encoding(true).GetPreamble();
            fPreambleLength = fPreamble.Length;
        }

        public string CombinePath(string part1, string part2)
        {
            return Path.Combine(part1, part2);
        }

        public bool FolderExists(string folder)
        {
            return Directory.Exists(folder);
        }

        public void CreateFolder(string folder)
        {
            Directory.CreateDirectory(folder);
        }

        public IList<string> GetSubfolders(string folder)
        {
            // Only direct children are listed; the searchPattern overload below is also
            // non-recursive, unlike GetFiles with a pattern.
            return new List<string>(Directory.GetDirectories(folder));
        }

        public IList<string> GetSubfolders(string folder, string searchPattern)
        {
            return new List<string>(Directory.GetDirectories(folder, searchPattern));
        }

        public string GetFolderName(string filename)
        {
            // Parent folder of the path, e.g. C:\proj\src\a.cs gives C:\proj\src.
            return Path.GetDirectoryName(filename);
        }

        public string GetSubfolderName(string filename)
        {
            // Last path segment, e.g. C:\proj\src gives src.
            return new DirectoryInfo(filename).Name;
        }

        public string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        public bool FileIsReparsePoint(string filename)
        {
            // GetAttributes throws for a path that does not exist; it does not return false.
            var attributes = File.GetAttributes(filename);
            return (attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }

        public IList<string> GetFiles(string folder)
        {
            return new List<string>(Directory.GetFiles(folder));
        }

        public IList<string> GetFiles(string folder, string searchPattern)
        {
            // Searches the whole tree below folder, whereas GetFiles(folder) lists only the top
            // level.
            return new List<string>(Directory.GetFiles(folder, searchPattern, SearchOption.AllDirectories));
        }

        public string ReadTextFile(string filename)
        {
            return File.ReadAllText(filename);
        }

        public ITextContents ReadTextFileWithEncoding(string filename)
        {
            var fileData = ReadBinaryFile(filename);

            var isUTF8 = true;
            // The file counts as UTF-8 only if every preamble byte matches; a file shorter than
            // the mark fails the i >= fileData.Length test.
            for (var i = 0; i < fPreambleLength; ++i)
            {
                if (i >= fileData.Length || fileData[i] != fPreamble[i])
                {
                    isUTF8 = false;
                    break;
                }
            }

            if (isUTF8)
            {
                // Decodes only what follows the mark, e.g. bytes EF BB BF 41 are read from offset
                // 3 with length 1 and give "A".
                return new TextFileContents(Encoding.UTF8.GetString(fileData, fPreambleLength, fileData.Length - fPreambleLength), Encoding.UTF8);
            }

            // Without a mark every byte is decoded as ASCII, where bytes above 0x7F become '?',
            // and ASCII is reported as the encoding.
            return new TextFileContents(Encoding.ASCII.GetString(fileData), Encoding.ASCII);
        }

        public byte[] ReadBinaryFile(string filename)
        {
            return File.ReadAllBytes(filename);
        }

        public void WriteTextFile(string filename, string contents)
        {
            // Plain text is always saved as ASCII.
            WriteTextFileWithEncoding(filename, contents, Encoding.ASCII);
        }

        public void WriteTextFileWithEncoding(string filename, ITextContents contents)
        {
            // File.WriteAllText writes a byte-order mark when given Encoding.UTF8, so text read as
            // UTF-8 is written back with its mark.
            File.WriteAllText(filename, contents.Contents, contents.Encoding);
        }

        public void WriteTextFileWithEncoding(string filename, string contents, Encoding encoding)
        {
            WriteTextFileWithEncoding(filename, new TextFileContents(contents, encoding));
        }

        public void WriteBinaryFile(string filename, byte[] contents)
        {
            File.WriteAllBytes(filename, contents);
        }
    }
}
