/*
 * Immutable ITextContents: the text and its encoding are fixed in the constructor and only read
 * afterwards. FileSystem creates it when reading and writing text.
 */
namespace Addins
{
    using System.Runtime.InteropServices;
    using System.Text;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class TextFileContents : ITextContents
    {
        private readonly string fContents;
        private readonly Encoding fEncoding;

        public TextFileContents(string contents, Encoding encoding)
        {
            fContents = contents;
            fEncoding = encoding;
        }

        public string Contents
        {
            get { return fContents; }
        }

        public Encoding Encoding
        {
            get { return fEncoding; }
        }
    }
}
