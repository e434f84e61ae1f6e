/*
 * Builds and queries a document of named fields on top of BsonCollection. Each Add method
 * constructs a BsonElement with this document as owner. The element's constructor registers it in
 * the collection, and the object initializer then sets its name and value, so elements keep
 * insertion order. Lookups scan Items linearly by exact name. Names are not checked for
 * duplicates, so adding the same name twice stores two elements, and lookups return the first.
 */
using System;

namespace BranoMex.SDK
{
    public class BsonDocument : BsonCollection
    {
        public override BsonType Type
        {
            get { return BsonType.EmbeddedDocument; }
        }

        public void AddDouble(string name, double value)
        {
            // The constructor's SetOwner has already appended the element to Items, so the new
            // element needs no separate Add and no reference to it is kept.
            new BsonElement(this, BsonType.Double) { AsDouble = value, Name = name };
        }

        public void AddString(string name, string value)
        {
            new BsonElement(this, BsonType.UTF8String) { AsString = value, Name = name };
        }

        public BsonElement AddDocument(string name)
        {
            return AddDocument(name, new BsonDocument());
        }

        public BsonElement AddDocument(string name, BsonDocument value)
        {
            // The three-argument constructor keeps this same value instance as the nested
            // collection that AsDocument returns, so later edits to value show through the
            // element.
            return new BsonElement(this, BsonType.EmbeddedDocument, value) { Name = name };
        }

        public BsonElement AddArray(string name)
        {
            return AddArray(name, new BsonArray());
        }

        public BsonElement AddArray(string name, BsonArray value)
        {
            return new BsonElement(this, BsonType.Array, value) { Name = name };
        }

        public void AddBinary(string name, byte[] value)
        {
            new BsonElement(this, BsonType.BinaryData) { AsBinary = value, Name = name };
        }

        public void AddBoolean(string name, bool value)
        {
            new BsonElement(this, BsonType.Boolean) { AsBoolean = value, Name = name };
        }

        public void AddDateTime(string name, DateTime value)
        {
            new BsonElement(this, BsonType.UTCDateTime) { AsDateTime = value, Name = name };
        }

        public void AddNull(string name)
        {
            new BsonElement(this, BsonType.Null) { Name = name };
        }

        public void AddInt32(string name, int value)
        {
            new BsonElement(this, BsonType.Int32) { AsInt32 = value, Name = name };
        }

        public void AddInt64(string name, long value)
        {
            new BsonElement(this, BsonType.Int64) { AsInt64 = value, Name = name };
        }

        public void AddGuid(string name, Guid value)
        {
            // The BinaryData type passed here is replaced anyway, because the AsGuid setter clears
            // the element and stores the 21-byte layout with subtype 4.
            new BsonElement(this, BsonType.BinaryData) { AsGuid = value, Name = name };
        }

        /// <summary>
        /// Evaluates the type of the value and adds binary-data (byte[]),
        /// boolean (bool), Int64 (long),  Int32 (int), Double (double), 
        /// string (string), Guid or UTC datetime (DateTime) item to the document.
        /// If you pass null then the type of the 
        /// added value will be NULL.
        /// Raises BsonException if the type of the value is not supported.
        /// </summary>
        public void AddVariant(string name, Object value)
        {
            // Starts as Null so the AsVariant setter can choose the type from the runtime type of
            // value. If that setter throws, the element has already been added and stays in the
            // document as Null.
            BsonElement e = new BsonElement(this, BsonType.Null);
            e.Name = name;
            e.AsVariant = value;
        }

        public BsonElement FindItem(string name)
        {
            int i = IndexOf(name);
            // Returns null rather than throwing when no element has that name; ItemByName is the
            // throwing form.
            return i != -1 ? this.Items[i] : null;
        }

        public BsonElement ItemByName(string name)
        {
            BsonElement element = FindItem(name);
            if (element == null)
            {
                throw new BsonException("{0} property not found.", name);
            }
            return element;
        }

        public int IndexOf(string name)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                // String equality is case-sensitive and ordinal, and the first match wins when
                // names repeat.
                if (Items[i].Name == name)
                {
                    return i;
                }
            }
            return -1;
        }

        public void AddElement(BsonElement value)
        {
            // SetOwner detaches the element from any previous collection before appending it here.
            value.SetOwner(this);
        }
    }
}
