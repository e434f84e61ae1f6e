/*
 * Converts between BsonElement values and their encoded bytes, and reads and writes whole
 * documents on a seekable stream. Scalar conversions use BitConverter, so multi-byte numbers
 * follow the platform's byte order. Writing walks a collection and emits each element as a type
 * byte, a zero-terminated name and the stored value bytes, recursing into nested collections; it
 * then patches the document length in front. Reading bounds a document by its length prefix and
 * hands the remaining byte budget to ReadElementFromStream. That method sizes each value from its
 * type, creates the element in the owner and recurses for nested documents and arrays.
 */
using System;
using System.IO;
using System.Text;

namespace BranoMex.SDK
{
    public static class BsonUtils
    {
        /// <summary>
        /// Guid binary layout: a 4-byte length, one subtype byte at offset 4, and 16 Guid bytes
        /// from offset 5, 21 bytes in total.
        /// </summary>
        internal const int Guid_Size = 21;
        internal const int Binary_SubType_offset = 4;
        internal const int Binary_data_offset = 5;

        /// <summary>
        /// DateTimes are stored as milliseconds from this point. Its Kind is unspecified, and no
        /// time-zone conversion is applied.
        /// </summary>
        static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);

        internal static Guid BytesToGuid(byte[] value)
        {
            if ((value != null ? value.Length : 0) != Guid_Size)
            {
                throw new BsonException("Error at reading Guid type");
            }

            // Subtype 4 is what GuidToBytes writes; any other subtype is rejected.
            if (value[Binary_SubType_offset] != 4)
            {
                throw new BsonException("Error at reading Guid type");
            }

            byte[] uid = new byte[16];
            Array.Copy(value, Binary_data_offset, uid, 0, 16);
            // The byte order of the 16 bytes follows Guid.ToByteArray, matching GuidToBytes.
            return new Guid(uid);
        }

        internal static byte[] GuidToBytes(Guid value)
        {
            byte[] result = new byte[Guid_Size];
            Buffer.BlockCopy(Int32ToBytes(16), 0, result, 0, 4);
            result[4] = 4;

            Buffer.BlockCopy(value.ToByteArray(), 0, result, 5, 16);
            return result;
        }

        internal static double BytesToDouble(byte[] value)
        {
            return BitConverter.ToDouble(value, 0);
        }

        internal static byte[] DoubleToBytes(double value)
        {
            return BitConverter.GetBytes(value);
        }

        internal static bool BytesToBoolean(byte[] value)
        {
            return BitConverter.ToBoolean(value, 0);
        }

        internal static byte[] BooleanToBytes(bool value)
        {
            return BitConverter.GetBytes(value);
        }

        internal static DateTime BytesToDateTime(byte[] value)
        {
            long mSecs = BytesToInt64(value);
            // Reverses DateTimeToBytes by adding the stored milliseconds back to the epoch.
            return UnixEpoch.AddMilliseconds(mSecs);
        }

        internal static byte[] DateTimeToBytes(DateTime value)
        {
            // Convert.ToInt64 rounds fractional milliseconds to the nearest value; e.g. one day
            // after the epoch gives 86,400,000.
            long mSecs = Convert.ToInt64((value - UnixEpoch).TotalMilliseconds);
            return Int64ToBytes(mSecs);
        }

        internal static int BytesToInt32(byte[] value)
        {
            return BitConverter.ToInt32(value, 0);
        }

        internal static byte[] Int32ToBytes(int value)
        {
            return BitConverter.GetBytes(value);
        }

        internal static long BytesToInt64(byte[] value)
        {
            return BitConverter.ToInt64(value, 0);
        }

        internal static byte[] Int64ToBytes(long value)
        {
            return BitConverter.GetBytes(value);
        }

        internal static string BytesToString(byte[] value)
        {
            // The smallest valid encoding is 5 bytes: the 4-byte length plus the terminator of an
            // empty string.
            if ((value != null ? value.Length : 0) < 5)
            {
                throw new BsonException("Error at parsing BSON data");
            }
            
            int len = BytesToInt32(value);
            // The length counts the terminator, so it must be at least 1 and fit in the bytes
            // after the prefix.
            if (len < 1 || len > ((value != null ? value.Length : 0) - 4))
            {
                throw new BsonException("Error at parsing BSON data");
            }

            if (value[len + 4 - 1] != 0)
            {   
                throw new BsonException("Error at parsing BSON data");
            }

            // Decodes len - 1 bytes from offset 4, dropping the terminator; e.g. a length of 3
            // followed by 'a', 'b', 0 yields "ab".
            return System.Text.Encoding.UTF8.GetString(value, 4, len - 1);
        }

        internal static byte[] StringToBytes(string value)
        {
            // Appending the zero before encoding makes the stored length include the terminator;
            // "ab" becomes 3 UTF-8 bytes and a 7-byte result.
            byte[] valueBytes = System.Text.Encoding.UTF8.GetBytes(value + "\0");

            byte[] result = new byte[ 4 + (valueBytes != null ? valueBytes.Length : 0) ];
            Buffer.BlockCopy(Int32ToBytes(valueBytes != null ? valueBytes.Length : 0), 0, result, 0, 4);
            Buffer.BlockCopy(valueBytes, 0, result, 4, valueBytes != null ? valueBytes.Length : 0);

            return result;
        }

        internal static string EncodeBytesToString(byte[] value)
        {
            return Convert.ToBase64String(value);
        }

        internal static byte[] DecodeStringToBytes(string value)
        {
            return Convert.FromBase64String(value);
        }

        internal static byte[] BytesToBinary(byte[] value)
        {
            int size = BytesToInt32(value);           
            byte[] result = new byte[size];
            // Skips the 4-byte length and the subtype byte at index 4, copying only the number of
            // payload bytes given by the prefix.
            Buffer.BlockCopy(value, 5 /* 6 - 1 */, result, 0, size);
            return result;
        }

        internal static byte[] BinaryToBytes(byte[] value)
        {
            int size = value != null ? value.Length : 0;

            byte[] result = new byte[ 5 + size ];
            Buffer.BlockCopy(Int32ToBytes(size), 0, result, 0, 4);
            // Plain byte arrays get subtype 0 here, so IsGuid never treats them as a Guid.
            result[4] = (byte)0 /* Binary_Basic */;
            Buffer.BlockCopy(value, 0, result, 5, size);
            return result;
        }

        public static void ReadDocumentFromStream(BsonCollection dest, Stream source, int maxSize)
        {
	        /*
		        READING OF SIZE
	        */
	        if (maxSize < 0) {
		        // A negative maxSize means the whole stream is one document: reading restarts at
		        // position 0 and may run to the stream's end.
		        maxSize = (int)source.Length; //end of stream
                source.Position = 0;
	        }
	        else {
		        // Otherwise maxSize is a byte budget counted from the current position, turned
		        // here into an absolute end offset.
		        maxSize += (int)source.Position;
	        }


            byte[] sizeBytes = new byte[4];
            source.Read(sizeBytes, 0, 4);

	        // This is the absolute end of the document, because the length prefix counts itself;
	        // e.g. an empty document of five bytes (length 5, then a zero) read at 0 ends at 5.
	        int srcPos = (int)(source.Position - 4 + BitConverter.ToInt32(sizeBytes, 0));
            if (srcPos > maxSize) {
                throw new BsonException("BSON stream is broken");
	        }

	        // srcPos now points at the terminating zero byte. For the empty example that is 4, so
	        // the loop reads the zero at once and stops.
	        srcPos--;

	        //READING OF DATA

	        while (srcPos >= source.Position)
            {
		        if (srcPos == source.Position) {
			        byte eof = (byte)source.ReadByte();
			        if (eof != 0)
			        {
                        throw new BsonException("BSON stream is broken. Eof tag is missed");
			        }
			        break;
		        }

		        // Each element may use only the bytes before the terminator.
		        ReadElementFromStream( source, dest, (int)(srcPos - source.Position) );
	        }
        }

        public static void WriteDocumentToStream(BsonCollection source, Stream dest)
        {
            long startOfDocument = dest.Position;
            // Placeholder for the length, overwritten once the content size is known; this needs a
            // seekable stream.
            byte[] buffer = Int32ToBytes(0);
            dest.Write(buffer, 0, buffer.Length);
        
	        //
	        // Writing of content
	        //
            int count = source.Count;
	        for (int i = 0; i < count; i++)
            {
                WriteElementToStream(source[i], dest);
	        }
	        dest.WriteByte(0);

	        //
			// Writing of size
				
			long endOfDocument = dest.Position;
			dest.Position = startOfDocument;
			// The length spans the prefix, all elements and the terminator, e.g. 5 for an empty
			// document.
			buffer = Int32ToBytes((int)(endOfDocument - startOfDocument));
            dest.Write(buffer, 0, buffer.Length);
	        // Restores the position so a parent document keeps writing after this one.
	        dest.Position = endOfDocument;
        }

        internal static void WriteElementToStream(BsonElement source, Stream dest)
        {
	        //Type of element

            dest.WriteByte((byte)source.Type);

	        //Name of element

            byte[] nameBytes = Encoding.UTF8.GetBytes(source.Name);
            // The name comes from the Name getter, so array items write their index.
            dest.Write(nameBytes, 0, nameBytes != null ? nameBytes.Length : 0);
            dest.WriteByte(0);

	        //Value of element
            if (source.IsDocument())
            {
                WriteDocumentToStream(source.AsDocument, dest);
            }
            else if (source.IsArray()) 
            {
                WriteDocumentToStream(source.AsArray, dest);
            } else 
            {
                // Scalar bytes are already in wire layout, length prefixes included, so they are
                // copied as they are.
                dest.Write(source.Value, 0, source.Value != null ? source.Value.Length : 0);
            }
        }

        static void ReadElementFromStream(Stream source, BsonCollection owner, int maxSize)
        {
	        //getting of element type

            BsonType type = (BsonType)source.ReadByte();

	        // getting of element name

            byte[] nameBytes = new byte[128];
            // The name and value together must fit within this absolute limit.
            long endOfStream = source.Position + maxSize;
	        int nameLen = 0;
            while (source.Position < endOfStream)
            {
                nameBytes[nameLen] = (byte)source.ReadByte();
                if (nameBytes[nameLen] == 0)
                {
                    break;
                }
                nameLen++;

                if (nameLen == (nameBytes != null ? nameBytes.Length : 0))
                {
                    // The buffer doubles once full, so names longer than 128 bytes are accepted.
                    byte[] buf = new byte[nameLen * 2];
			        Buffer.BlockCopy(nameBytes, 0, buf, 0, nameLen);
			        nameBytes = buf;
                }
	        }
            if (source.Position > endOfStream)
            {
                throw new BsonException("BSON stream is broken: cannot read name");
            }

    	    string name = nameLen <= 0 ? String.Empty : Encoding.UTF8.GetString(nameBytes, 0, nameLen);

            int size;
            byte[] sizeBytes;
            switch (type)
            {
                case BsonType.EmbeddedDocument:
                case BsonType.Array:
                    {
                        sizeBytes = new byte[4];
                        source.Read(sizeBytes, 0, 4);
                        // Peeks at the nested length and rewinds, because ReadDocumentFromStream
                        // reads the prefix itself.
                        source.Position = source.Position - 4;
                        int docSize = BitConverter.ToInt32(sizeBytes, 0);
                        if (docSize < 0 || docSize > Math.Min(endOfStream, source.Length) - source.Position)
                        {
                            throw new BsonException("BSON stream is broken");
                        }
                        BsonCollection docValue;
                        if (type == BsonType.EmbeddedDocument)
                        {
                            if (owner is BsonDocument)
                            {
                                // Adding the child first attaches it to owner, and the recursive
                                // read then fills it. Array owners add it without a name.
                                docValue = ((BsonDocument)owner).AddDocument(name).AsDocument;
                            }
                            else 
                            {
                                docValue = ((BsonArray)owner).AddDocument().AsDocument;
                            }
                        }
                        else 
                        {
                            if (owner is BsonDocument)
                            {
                                docValue = ((BsonDocument)owner).AddArray(name).AsArray;
                            }
                            else
                            {
                                docValue = ((BsonArray)owner).AddArray().AsArray;
                            }
                        }
                        ReadDocumentFromStream(docValue, source, docSize);
                        // Nested values live in the child collection, so nothing is read into
                        // fValue.
                        return;
                    }
                case BsonType.Double:
                    {
                        size = 8;
                        break;
                    }
                case BsonType.Boolean:
                    {
                        size = 1;
                        break;
                    }
                case BsonType.Null:
                    {
                        size = 0;
                        break;
                    }
                case BsonType.UTCDateTime:
                    {
                        size = 8;
                        break;
                    }
                case BsonType.BinaryData:
                    {
                        sizeBytes = new byte[4];
                        source.Read(sizeBytes, 0, 4);
                        source.Position = source.Position - 4;
                        // The stored bytes keep the header: payload length plus the 4-byte prefix
                        // and the subtype byte, e.g. 16 Guid bytes give 21.
                        size = BitConverter.ToInt32(sizeBytes, 0) + 5;
                        break;
                    }
                case BsonType.UTF8String:
                    {
                        sizeBytes = new byte[4];
                        source.Read(sizeBytes, 0, 4);
                        source.Position = source.Position - 4;
                        // The prefix counts the string bytes and terminator; adding 4 covers the
                        // prefix itself, matching StringToBytes.
                        size = BitConverter.ToInt32(sizeBytes, 0) + 4;
                        break;
                    }
                case BsonType.Int32:
                    {
                        size = 4;
                        break;
                    }
                case BsonType.Int64:
                    {
                        size = 8;
                        break;
                    }
                default:
                    {
                        throw new BsonException("Cannot process {0} tag", type.ToString());
                    }
            }

            // Rejects a size that would read past the element's budget or past the end of the
            // stream.
            if (size < 0 || size > Math.Min(endOfStream, source.Length) - source.Position)
            {
                throw new BsonException("BSON stream is broken");
            }

            byte[] newBuffer = new byte[size];
            source.Read(newBuffer, 0, size);

            if (owner is BsonDocument)
            {
                // Constructing with owner appends the element; Value takes the raw bytes without
                // conversion.
                new BsonElement(owner, type) { Name = name, Value = newBuffer };
            }
            else
            {
                // Array items get no name because the Name setter throws for array owners, so the
                // name read from the stream is dropped.
                new BsonElement(owner, type) { Value = newBuffer };
            }
        }        
    }
}
