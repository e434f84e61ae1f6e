/*
 * Holds named session values in two case-insensitive dictionaries: live objects in _values, and
 * still-serialised entries (a serializer marker plus bytes) in _complexObjectsCache.
 * LoadFromStream fills these from a variant stream. The indexer deserialises a cached entry lazily
 * on its first read and moves it into _values. SaveToStream writes a count followed by name/value
 * pairs: values that cannot be written as variants are serialised with a marker, and cached
 * entries are written back as they are. The indexer and Remove take _syncRoot before changing
 * either dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BranoMex.SDK;
using System.Security.Principal;
using BranoMex.SDK.Helpers;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using BranoMex.SDK.Types;

namespace BranoMex.SDK.Server
{
    public abstract class SerializableSession : BranoMex.SDK.Server.ISession, IDisposable
    {
        /// <summary>
        /// This is the lock object used by the indexer and by Remove.
        /// </summary>
        private readonly Object _syncRoot = new Object();

        /// <summary>
        /// Live values keyed case-insensitively, so "UserName" and "username" refer to the same
        /// entry.
        /// </summary>
        private Dictionary<String, Object> _values = new Dictionary<string, object>(32, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps each name to a pair of serializer marker and bytes that has not yet been
        /// deserialised. The indexer getter, the indexer setter and Remove all take a name out of
        /// this cache.
        /// </summary>
        private Dictionary<String, KeyValuePair<String, Byte[]>> _complexObjectsCache = new Dictionary<String, KeyValuePair<String, Byte[]>>(32, StringComparer.OrdinalIgnoreCase);

        private DateTime _created;

        private DateTime _lastAccessed;

        private bool _disposed;

        private Guid _sessionID;

        private bool _isNew;

        private bool _isChanged;

        /// <summary>
        /// This marker is written in front of bytes produced by BinaryFormatter.
        /// </summary>
        private const String SERIALIZER_MARKER_NET = ".NET Serialized";

        /// <summary>
        /// This marker is written in front of bytes produced by ComplexTypeSerializer.
        /// </summary>
        private const String SERIALIZER_MARKER_RO = "BinMessage";

        /// <summary>
        ///  Constructor.
        /// </summary>
        protected SerializableSession(Guid sessionId, bool isNew)
        {
            _sessionID = sessionId;

            _isNew = isNew;
            // A new session starts out changed, while a loaded session starts out unchanged until
            // it is modified.
            _isChanged = isNew;

            // Only new sessions get timestamps here. Other sessions keep default DateTime values
            // until Created or LastAccessed is set.
            if (isNew)
            {
                _created = DateTime.UtcNow;
                _lastAccessed = _created;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Dispose only sets the flag; the stored values stay in place.
            _disposed = true;
        }

        /// <summary>
        /// Gets a value associated with a specified name.
        /// </summary>
        public Object this[String name]
        {
            get
            {
                lock(this._syncRoot)
                {
                    KeyValuePair<String, Byte[]> data;
                    // On a cached name, the getter deserialises the bytes, moves the object into
                    // _values and sets _isChanged. As a result, simply reading a cached value
                    // makes IsChanged true.
                    if (this._complexObjectsCache.TryGetValue(name, out data))
                    {
                        this._isChanged = true;
                        Object complexValue = DeserializeComplexObject(data);
                        this._complexObjectsCache.Remove(name);
                        this._values[name] = complexValue;
                        return complexValue;
                    }
                    else
                    { 
                        Object value;
                        // An unknown name returns null, because TryGetValue leaves the out value
                        // as null.
                        this._values.TryGetValue(name, out value);
                        return value;
                    }
                }
            }
            // Sets a name/value in a collection.
            set
            {
                lock (this._syncRoot)
                {
                    this._isChanged = true;
                    // The stale cached bytes are dropped. Without this step, SaveToStream would
                    // write the name twice, once from each dictionary.
                    if (this._complexObjectsCache.ContainsKey(name))
                    {
                        this._complexObjectsCache.Remove(name);
                    }

                    this._values[name] = value;
                }
            }
        }

        /// <summary>
        /// Gets an <see cref="T:System.Collections.ObjectModel.ReadOnlyCollection`1"></see> object that contains the names of the items in the session.
        /// </summary>
        public ReadOnlyCollection<String> Names
        {
            get 
            {
                // Builds a snapshot list of names from both dictionaries, so later changes to the
                // session do not affect the returned collection.
                List<String> names = new List<String>();
                Dictionary<String, object>.KeyCollection keys = this._values.Keys;
                if ( keys != null )
                {
                    foreach(String key in keys)
                        names.Add(key);
                }
                names.AddRange(this._complexObjectsCache.Keys);

                return new ReadOnlyCollection<String>(names);
            }
        }

        /// <summary>
        /// Gets the roles associated with the session.
        /// </summary>
        public String[] Roles
        {
            get
            {
                // Roles are stored through the indexer under "___Roles", so reading them can
                // trigger deserialisation. A missing value, or one that is not a String[], yields
                // the shared empty array.
                String[] roles = ((ISession)this)["___Roles"] as String[];

                if ( roles == null )
                    return BranoMex.SDK.Server.SessionRolesHelper.EmptyStringArray;
                else
                    return roles;
            }
            set 
            {
                ((ISession)this)["___Roles"] = value;
            }
        }

        /// <summary>
        /// Gets the number of items in the session.
        /// </summary>
        public int Count
        {
            get { return this._values.Count; }
        }

        /// <summary>
        /// Gets the time when the session was created.
        /// </summary>
        public DateTime Created
        {
            get { return this._created; }
            set { this._created = value; }
        }

        /// <summary>
        /// Gets the last time this session had been accessed
        /// </summary>
        public DateTime LastAccessed
        {
            get { return this._lastAccessed;  }
            set { this._lastAccessed = value; }
        }

        /// <summary>
        /// Session timeout; not tracked by this implementation, always 0.
        /// </summary>
        public int Timeout
        {
            // The getter always returns 0, and values passed to the setter are discarded.
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Gets a value indicating whether the session has expired.
        /// </summary>
        public bool Expired
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating session has been disposed.
        /// </summary>
        public bool Disposed
        {
            get { return this._disposed; }
            private set { this._disposed = value; }
        }

        /// <summary>
        /// Gets the unique session identifier.
        /// </summary>
        public Guid SessionID
        {
            get { return this._sessionID; }
        }

        /// <summary>
        /// Deletes an item from a session.
        /// </summary>
        public void Remove(String name)
        {            
            lock(this._syncRoot)
            {
                // IsChanged becomes true even when the name was not present in either dictionary.
                this._isChanged = true;
                this._values.Remove(name);
                this._complexObjectsCache.Remove(name);
            }
        }

        /// <summary>
        /// Does nothing; session timeout is not tracked here.
        /// </summary>
        public void Touch()
        {
        }

        /// <summary>
        /// Gets a value indicating whether the session is new.
        /// </summary>
        public bool IsNew
        {
            get { return this._isNew; }
            private set { this._isNew = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the session is changed.
        /// </summary>
        public bool IsChanged
        {
            get { return this._isChanged; }
            private set { this._isChanged = value; }
        }

        public void LoadFromStream(Stream stream)
        {
            // An empty stream leaves every field as it was. The Length check requires a stream
            // that supports seeking.
            if ( stream.Length == 0 )
                return;

            // The first variant is the entry count. Int32, Int16 and Int64 are accepted; any other
            // type yields zero entries.
            Object oCount = VariantHelpers.ReadVariantFromStream(stream);

	        Int32 count;
	        if (oCount is Int32)
                count = (Int32)oCount;
            else
	            if (oCount is Int16)
		            count = (Int16)oCount;
	            else
	                if (oCount is Int64)
		                count = (Int32)((Int64)oCount);
	                else
		                count = 0;

            // Only _values is cleared before loading; anything already in _complexObjectsCache
            // stays.
            this._values.Clear();
            for (Int32 i = 0; i < count; i++)
            { 
                String key = (String)VariantHelpers.ReadVariantFromStream(stream);
                Object value = VariantHelpers.ReadVariantFromStream(stream);

                // A value that is the two-element array {".NET Serialized", bytes} goes into the
                // cache undeserialised; every other value is stored directly.
                if ( TryConvertToSerializedComplexObject(value) )
                {
                    Object[] data = (Object[])value;
                    KeyValuePair<String, Byte[]> item = new KeyValuePair<String, Byte[]>((String)data[0], (Byte[])data[1]);
                    // Dictionary.Add throws if a name repeats in the stream, and the comparison
                    // ignores case.
                    this._complexObjectsCache.Add(key, item);
                }
                else
                    this._values.Add(key, value);
            }

            // Loading counts as unchanged, even though the dictionaries were just rewritten.
            this._isChanged = false;
        }

        public void SaveToStream(Stream stream)
        {
            // The count covers both dictionaries. For example, 3 live values and 2 cached entries
            // give a count of 5, which matches the 5 pairs written below and read by
            // LoadFromStream's loop.
            VariantHelpers.WriteVariantToStream(this._values.Count + this._complexObjectsCache.Count, stream);
            
            foreach(var kvp in this._values)
            {
                Object kvpValue = kvp.Value;
                // A value that cannot be written as a variant is replaced by a [marker, bytes]
                // array, which TryConvertToSerializedComplexObject recognises on load.
                if ( !VariantHelpers.IsValueSupportedAsVariant(kvpValue) )
                {
                    kvpValue = SerializeComplexObject(kvpValue);
                }

                VariantHelpers.WriteVariantToStream(kvp.Key, stream);
                VariantHelpers.WriteVariantToStream(kvpValue, stream);
            }

            // A single array is reused for every cached entry; each write completes before the
            // next iteration overwrites it.
            Object[] storedData = new Object[2];
            foreach(var kvp in this._complexObjectsCache)
            {
                storedData[0] = kvp.Value.Key;
                storedData[1] = kvp.Value.Value;
                VariantHelpers.WriteVariantToStream(kvp.Key, stream);
                VariantHelpers.WriteVariantToStream(storedData, stream);
            }            
        }

        /// <summary>
        /// Only an array of exactly two elements, a non-empty string equal to one of the two
        /// markers followed by a Byte[], counts as serialised; any other array is kept as a plain
        /// value.
        /// </summary>
        private static Boolean TryConvertToSerializedComplexObject(Object data)
        {
            if ( data == null )
                return false;

            if ( !(data is Object[]) )
                return false;

            Object[] objects = (Object[])data;
            if ( objects.Length != 2 )
                return false;

            if ( !(objects[0] is String) || !(objects[1] is Byte[]) )
                return false;

            String serializer = (String) objects[0];
            if ( String.IsNullOrEmpty(serializer) )
                return false;

            return serializer == SERIALIZER_MARKER_NET || serializer == SERIALIZER_MARKER_RO;
        }

        private static Object[] SerializeComplexObject(Object value)
        {
            // ComplexType instances, and arrays accepted by the two-argument
            // IsValueSupportedAsVariant overload, go through ComplexTypeSerializer. Everything
            // else goes through BinaryFormatter.
            if (value is ComplexType || (value is System.Array && VariantHelpers.IsValueSupportedAsVariant(value, true)) )
            {
                return SerializeComplexType(value);
            }

            return SerializeNetObject(value);
        }

        private static Object[] SerializeComplexType(Object value)
        {
            Byte[] buffer = new ComplexTypeSerializer().Serialize(value);
            return new Object[] { SERIALIZER_MARKER_RO, buffer };
        }

        private static Object[] SerializeNetObject(Object value)
        {
            using(MemoryStream ms = new MemoryStream(1024))
            {
                BinaryFormatter f = new BinaryFormatter();
                f.Serialize(ms, value);

                return new Object[] { SERIALIZER_MARKER_NET, StreamHelpers.StreamToBuffer(ms, false) };
            }
        }

        private static Object DeserializeComplexObject(KeyValuePair<String,Byte[]> data)
        { 
            // Any marker other than the ComplexTypeSerializer marker selects BinaryFormatter.
            // LoadFromStream caches only the two known markers.
            return data.Key == SERIALIZER_MARKER_RO ? DeserializeComplexType(data.Value): DeserializeNetObject(data.Value);
        }

        private static Object DeserializeComplexType(Byte[] data)
        {
            ComplexTypeSerializer serializer = new ComplexTypeSerializer();
            return serializer.Deserialize(data);
        }

        private static Object DeserializeNetObject(Byte[] data)
        {
            using(MemoryStream ms = new MemoryStream(data))
            { 
                BinaryFormatter f = new BinaryFormatter();
                return f.Deserialize(ms);
            }
        }
    }
}
