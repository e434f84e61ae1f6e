using System;
using System.IO;
using System.Text;

namespace BranoMex.DataAbstract.OData.Mime {
    /// <summary>
    /// Helpers for reading CR/LF-terminated ASCII text from raw streams one byte at a time, so
    /// nothing is read past the line end.
    /// </summary>
    internal static class StreamUtility {
        /// <summary>
        /// Reads a line from a stream as bytes.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        /// <returns>The line as a byte array.</returns>
        private static byte[] ReadLineAsBytes(Stream stream) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }

            MemoryStream lineStream = new MemoryStream();
            try {
                while (true) {
                    // Get next byte from the stream.
                    int readValue = stream.ReadByte();

                    // Check to see if Value is valid or whether we've reached the end of input.
                    if (readValue == -1 && lineStream.Length > 0) {
                        break;
                    }
                    else if (readValue == -1 && lineStream.Length == 0) {
                        // We've reached the end of input and we haven't read anything into the line buffer, simply
                        // return null so the parser knows to shut down.
                        return null;
                    }

                    // Bytes above 127 are kept as is and are only compared with CR and LF.
                    char readChar = (char)readValue;
                    // A '\r' is dropped wherever it appears, not only before '\n'. So "a\rb\n"
                    // reads as "ab", and "\r" followed by end of input gives null.
                    if (readChar != '\r' && readChar != '\n') {
                        // We're not at a new line yet, append byte to the line buffer
                        lineStream.WriteByte((byte)readValue);
                    }

                    if (readChar == '\n') {
                        break;
                    }
                }

                return lineStream.ToArray();
            }
            finally {
                lineStream?.Dispose();
            }
        }

        /// <summary>
        /// Reads a line from a stream as ASCII.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        /// <returns>The line as a string.</returns>
        public static string ReadLineAsAscii(Stream stream) {
            byte[] line = ReadLineAsBytes(stream);
            // Encoding.ASCII turns each byte above 0x7F into '?'.
            return line == null ? null : Encoding.ASCII.GetString(line);
        }
    }
}
