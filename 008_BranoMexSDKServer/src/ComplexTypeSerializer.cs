/*
 * Converts a value into a byte buffer and back, using a BinSerializer over an in-memory stream.
 * Every value starts with an Int32: a non-negative number is an array length followed by that many
 * recursively encoded elements, and -1 marks a single value followed by a tag byte, 0 for a
 * variant or 1 for a ComplexType. The serializer lives in a field only during one Serialize or
 * Deserialize call, and the private methods read it from there, so overlapping calls on one
 * instance would share it.
 */
using System;
using System.IO;
using BranoMex.SDK.Types;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server
{
    internal class ComplexTypeSerializer
    {
        private BinSerializer fSerializer;

        public ComplexTypeSerializer()
        {
        }

        public byte[] Serialize(object value)
        {
            // A new serializer is made for each call; the 1024-byte initial capacity grows as
            // needed.
            fSerializer = new BinSerializer(new MemoryStream(1024), BinHelpers.DefaultStringEncoding);
            try
            {
                SerializeValue(value);

                return StreamHelpers.StreamToBuffer(fSerializer.Stream);   
            }
            finally
            {
                // Runs even if encoding throws, so the stream is disposed and the field cleared on
                // every exit.
                fSerializer.Stream.Dispose();
                fSerializer = null;
            }
        }

        private void SerializeValue(object value)
        {
            // Arrays are tested first, so any Array goes down the array path even if the variant
            // helper would also accept it.
            if (value is System.Array)
                SerializeArray((System.Array) value);
            else
            {
                // Values that are neither arrays nor variant-supported are cast to ComplexType,
                // and the cast throws for any other type.
                if (VariantHelpers.IsValueSupportedAsVariant(value))
                    SerializeVariant(value);
                else
                    SerializeComplexType((ComplexType) value);
            }
        }

        private void SerializeVariant(object value)
        {
            fSerializer.WriteInt32(-1);
            fSerializer.WriteByte(0);
            fSerializer.WriteVariant(String.Empty, value);
        }

        private void SerializeComplexType(ComplexType value)
        {
            fSerializer.WriteInt32(-1);
            fSerializer.WriteByte(1);
            fSerializer.WriteComplex(String.Empty, value);
        }

        private void SerializeArray(System.Array value)
        {
            // Example: new int[] {1, 2} writes 2, then for each element -1, tag 0 and the variant.
            fSerializer.WriteInt32(value.Length);
            for (int i = 0; i < value.Length; i++)
                SerializeValue(value.GetValue(i));
        }

        public object Deserialize(byte[] data)
        {
            fSerializer = new BinSerializer(new MemoryStream(data), BinHelpers.DefaultStringEncoding);
            try
            {
                return DeserializeValue();
            }
            finally
            {
                fSerializer.Stream.Dispose();
                fSerializer = null;
            }
        }

        private object DeserializeValue()
        {
            int length = fSerializer.ReadInt32();
            // Any negative length, not only -1, is read as a single value.
            if (length >= 0)
                return DeserializeArray(length);

            byte type = fSerializer.ReadByte();

            // Any tag other than 0 is decoded as a complex type.
            if (type == 0)
                return DeserializeVariant();
            else
                return DeserializeComplexType();
        }

        private object DeserializeVariant()
        {
            return fSerializer.ReadVariant(String.Empty);
        }

        private object DeserializeComplexType()
        {
            return fSerializer.ReadComplex(String.Empty, typeof (object));
        }

        private object[] DeserializeArray(int length)
        {
            // Arrays come back as object[] whatever their original element type; nested arrays
            // become nested object[].
            object[] result = new object[length];
            for (int i = 0; i < length; i++)
                result[i] = DeserializeValue();
            return result;
        }
    }
}
