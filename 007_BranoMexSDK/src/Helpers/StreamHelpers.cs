using System;
using System.IO;

namespace BranoMex.SDK.Helpers {
  /// <summary>
  /// Utility class to manipulate Streams
  /// </summary>
  public static class StreamHelpers {
    /// <summary>
    /// Produces an Ansi string from a stream
    /// </summary>
    /// <param name="stream">the stream to read from. The entire stream is read, starting at its beginning.</param>
    /// <returns>the created string</returns>
    public static string StreamToAnsiString( Stream stream ) {
      byte[] buffer = StreamToBuffer( stream );
      return BinHelpers.AnsiStringFromBuffer( buffer );
    }

    /// <summary>
    /// Reads a stream into a byte buffer
    /// </summary>
    /// <param name="stream">the stream to buffer from. The entire stream is read into the buffer, meaning a stream of unknown size should not be used unless the stream is unlimited.</param>
    /// <returns>the buffer with the read data</returns>
    public static byte[] StreamToBuffer( Stream stream ) {
      return StreamToBuffer(stream, false);
    }

    /// <summary>
    /// Reads a stream into a byte buffer
    /// </summary>
    /// <param name="stream">the stream to buffer from. The entire stream is read into the buffer, meaning a stream of unknown size should not be used unless the stream is unlimited.</param>
    /// <param name="resetStream">if true, the stream's position is reset to 0 after reading</param>
    /// <returns></returns>
    public static byte[] StreamToBuffer(Stream stream, bool resetStream) {
      // Reading always starts from the beginning, whatever the stream's current position; the
      // stream must be seekable and report a Length.
      stream.Seek(0, SeekOrigin.Begin);
      byte[] result = new byte[stream.Length];
      // Reads are repeated until the buffer is full or the stream reports its end.
      ReadFully(stream, result);
      if (resetStream)
        stream.Seek(0, SeekOrigin.Begin);
      return result;
    }

    private static void ReadFully(Stream stream, byte[] buffer) {
      int offset = 0;
      int read;
      while (offset < buffer.Length && (read = stream.Read(buffer, offset, buffer.Length - offset)) > 0)
        offset += read;
    }

    /// <summary>
    /// Produces a string from a stream, reading the entire stream from its beginning.
    /// </summary>
    /// <param name="stream">the stream to read from. It is assumed to be utf-8 encoded</param>
    /// <returns>the produced string</returns>
    public static string StreamToUtf8String( Stream stream ) {
      byte[] buffer = StreamToBuffer( stream );
      return BinHelpers.Utf8StringFromBuffer( buffer );
    }

    /// <summary>
    /// Produces a string from a stream, from the stream's current position to its end position.
    /// </summary>
    /// <param name="stream">the stream to read from. It is assumed to be utf-8 encoded</param>
    /// <returns>the produced string</returns>
    public static string RestOfStreamToUtf8String(Stream stream) {
      // Only the bytes from the current position onward are read; earlier content is ignored and
      // the position is left at the end.
      var buffer = new byte[stream.Length - stream.Position];
      ReadFully(stream, buffer);
      return BinHelpers.Utf8StringFromBuffer(buffer);
    }

    /// <summary>
    /// Produces an Ansi string from a stream, from the current stream position to it's last position.
    /// </summary>
    /// <param name="stream">the stream to read from.</param>
    /// <returns>the created string</returns>
    public static string RestOfStreamToAnsiString(this Stream stream) {
      byte[] buffer = new byte[stream.Length - stream.Position];
      ReadFully(stream, buffer);
      return BinHelpers.AnsiStringFromBuffer( buffer );
    }

    /// <summary>
    /// Reads what is left of the stream as UTF-8 text; works on streams that cannot seek or tell
    /// their length, such as a request's input.
    /// </summary>
    public static string StreamToString(Stream stream) {
      using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8, false, BUFFER_SIZE, true))
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Writes an ansi encoded string to the provided stream.
    /// </summary>
    /// <param name="value">the string to be converted ("ansi encoded")</param>
    /// <param name="stream">the stream where the encoded string is to be written to. At exit, its position is moved after the written value</param>
    public static void AnsiStringToStream( string value, Stream stream ) {
      byte[] buffer = BinHelpers.AnsiStringToBuffer( value );
      stream.Write( buffer, 0, buffer.Length );
    }

    /// <summary>
    /// Writes an Utf8 encoded string to the provided stream.
    /// </summary>
    /// <param name="value">the string to be converted ("Utf8 encoded")</param>
    /// <param name="stream">the stream where the encoded string is to be written to. At exit, its position is moved after the written value</param>
    public static void Utf8StringToStream(string value, Stream stream) {
      byte[] buffer = BinHelpers.Utf8StringToBuffer(value);
      stream.Write(buffer, 0, buffer.Length);
    }

    public static Stream Utf8StringToStream(string s) {
      var bytes = BinHelpers.Utf8StringToBuffer(s);
      // The stream is returned with its position at the end of the written bytes, so callers must
      // seek to 0 before reading it.
      var stream = new MemoryStream(bytes.Length);
      stream.Write(bytes, 0, bytes.Length);
      return stream;
    }

    /// <summary>
    /// This is a public mutable field; changing it affects every later copy.
    /// </summary>
    public static int BUFFER_SIZE = 4096;

    /// <summary>
    /// Transfers data from one stream to another
    /// </summary>
    /// <param name="source">the source stream</param>
    /// <param name="destination">the destination stream</param>
    /// <param name="count">the maximum number of bytes to copy into destination. If non negative and if the source stream contains less (say) N bytes, the method raises and exception.</param>
    /// <returns>the number of byte copied into destination</returns>
    public static int CopyStreamToStream(this Stream source, Stream destination, int count) {
      if (source == null) {
        throw new ArgumentNullException("source");
      } else if (destination == null) {
        throw new ArgumentNullException("destination");
      } else if (count == 0) 
        return 0;

      // A negative count means copy until the source reports end of stream, with no length check
      // at the end.
      bool hasCount = count >= 0;

      // Pre-sizing only applies when destination is a MemoryStream and source is seekable;
      // otherwise the buffer grows as writes arrive.
      SetStreamCapacity(destination, source, count);

      // A count below BUFFER_SIZE shrinks the buffer to exactly count, so a count of 100 allocates
      // 100 bytes and never reads past it.
      int blockSize = (hasCount && count < BUFFER_SIZE) ? count : BUFFER_SIZE;
      byte[] buffer = new Byte[blockSize];
      int copiedBytesCount = 0;

      int bytesRead;
      while ((bytesRead = source.Read(buffer, 0, blockSize)) > 0) {
        copiedBytesCount += bytesRead;

        destination.Write(buffer, 0, bytesRead);

        // blockSize is shrunk before the next read, so the final read asks for only the remaining
        // bytes; with count 5000 the reads are 4096 and then 904.
        if (hasCount && copiedBytesCount >= count) {
          // we have copied the requested amount of data, there is nothing else to do.
          break;
        }
        else if (hasCount && (copiedBytesCount + blockSize) > count) {
          // the next read would copy past the specified amount, so shrink the block size if possible
          blockSize = count - copiedBytesCount; // no need to >= 0, account above
        }
      }

      // Check we read the proper amount
      if (hasCount && count != copiedBytesCount) {
        // A non-negative count is an exact requirement: a source that ends early throws rather
        // than returning a short copy.
        throw new Exception(String.Format("Too few bytes read from stream ({0} expected but {1} read)", count, copiedBytesCount));
      }

      return copiedBytesCount;
    }

    public static int CopyStreamToStream(this Stream source, Stream destination) {
      return CopyStreamToStream(source, destination, -1);
    }

    public static Stream CopyStreamToStream(this Stream source, int size) {
      var result = new MemoryStream();
      CopyStreamToStream(source, result, size);
      // Rewinding lets the caller read the copy straight away.
      result.Seek(0, SeekOrigin.Begin);
      return result;
    }

    public static Stream CopyStreamToStream(Stream source) {
      return CopyStreamToStream(source, -1);
    }

    /// <summary>
    /// Updates a stream so that it supports the Seek operation and thus can be used as an input stream in library handlers
    /// </summary>
    /// <param name="stream">the stream</param>
    /// <returns>a new stream whose content is a copy of the provided input stream, unless the intput stream already supports seeking, in which case the input stream was returned, and consumed</returns>
    public static Stream StreamToSeekableStream(Stream stream) {
      // A seekable input is returned as is, without rewinding, so its current position is kept.
      if ( stream.CanSeek )
        return stream;
      else
        return CopyStreamToStream( stream );
    }

    public static void SetStreamCapacity(Stream stream, Stream source, int count, int tailLength) {
      if (count == 0)
        return;
      if (!source.CanSeek)
        return;

      MemoryStream ms = stream as MemoryStream;
      if (ms == null)
        return;

      // The remaining length is cast to int, so sources larger than int range give a wrong size
      // here.
      int bytesToRead = (int)(source.Length - source.Position);
      // A non-positive count reserves room for everything left in the source, so a 10-byte stream
      // holding 3 bytes, read from position 4, gets 3 + 6 = 9 bytes of capacity.
      int newCapacity = (int)ms.Length + (count <= 0 ? bytesToRead : count) + tailLength;
      // Capacity is only ever raised, never lowered, so existing content and larger buffers are
      // kept.
      if (ms.Capacity < newCapacity)
        ms.Capacity = newCapacity;
    }

    public static void SetStreamCapacity(Stream stream, Stream source, int count) {
      SetStreamCapacity(stream, source, count, 0);
    }

    public static void SetStreamCapacity(Stream stream, Stream source) {
      SetStreamCapacity(stream, source, -1);
    }

  }
}
