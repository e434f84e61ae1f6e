using System;
using System.Collections.Generic;

namespace BranoMex.SDK
{
    /// <summary>Element type codes of the BSON specification.</summary>
    public enum BsonType : byte
    {
        Double = 1,
        UTF8String = 2,
        EmbeddedDocument = 3,
        Array = 4,
        BinaryData = 5,
        Boolean = 8,
        UTCDateTime = 9,
        Null = 10,
        Int32 = 16,
        Int64 = 18
    }

    /// <summary>Ordered elements of a BSON document or array; elements attach themselves through their owner.</summary>
    public abstract class BsonCollection
    {
        private readonly List<BsonElement> fItems = new List<BsonElement>();

        public abstract BsonType Type { get; }

        /// <summary>
        /// The live list, not a copy: removing an element through it removes it from this
        /// collection.
        /// </summary>
        public List<BsonElement> Items
        {
            get { return fItems; }
        }

        public int Count
        {
            get { return fItems.Count; }
        }

        public BsonElement this[int index]
        {
            get { return fItems[index]; }
        }

        /// <summary>
        /// Called when an element attaches itself to its owner; the same element added twice is
        /// listed twice.
        /// </summary>
        internal void Add(BsonElement element)
        {
            fItems.Add(element);
        }

        internal void Remove(BsonElement element)
        {
            // Removes the first occurrence only, and does nothing when the element is absent.
            fItems.Remove(element);
        }

        public int IndexOf(BsonElement element)
        {
            // Returns -1 when the element is not in this collection.
            return fItems.IndexOf(element);
        }
    }

    /// <summary>A BSON array: elements named by their position.</summary>
    public class BsonArray : BsonCollection
    {
        public override BsonType Type
        {
            get { return BsonType.Array; }
        }

        public BsonElement AddDocument()
        {
            return new BsonElement(this, BsonType.EmbeddedDocument, new BsonDocument());
        }

        public BsonElement AddArray()
        {
            return new BsonElement(this, BsonType.Array, new BsonArray());
        }

        public BsonElement AddNull()
        {
            return new BsonElement(this, BsonType.Null);
        }
    }
}
