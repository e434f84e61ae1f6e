namespace BranoMex.SDK.Types
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Base of every struct that travels in messages. Generated structs override ReadComplex and
    /// WriteComplex; the base streams the public properties in name order.
    /// </summary>
    [Serializable]
    public abstract class ComplexType : INotifyPropertyChanged
    {
        /// <summary>
        /// "field:" targets the event's backing field, so serializing the object does not try to
        /// serialize its subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void TriggerPropertyChanged(string propertyName)
        {
            // Does nothing when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void ReadComplex(Serializer serializer)
        {
            serializer.ReadObjectData(this);
        }

        public virtual void WriteComplex(Serializer serializer)
        {
            serializer.WriteObjectData(this);
        }
    }

    /// <summary>An xs:dateTime value: a DateTime with its time-zone offset in minutes.</summary>
    [Serializable]
    public class XsDateTime : ComplexType
    {
        /// <summary>
        /// The public parameterless constructor lets the serializers create instances through
        /// Activator.CreateInstance.
        /// </summary>
        public XsDateTime()
        {
        }

        public DateTime DateTime { get; set; }
        /// <summary>
        /// Given in minutes, e.g. 90 for an offset of one and a half hours.
        /// </summary>
        public int TimeZoneOffset { get; set; }
    }
}

namespace BranoMex.SDK.Exceptions
{
    using System;
    using BranoMex.SDK.Types;

    public class SessionNotFoundException : ServerException
    {
        public SessionNotFoundException()
            : base("Session not found")
        {
        }

        public SessionNotFoundException(string message)
            : base(message)
        {
        }

        public SessionNotFoundException(string message, bool fromServer)
            : base(message, fromServer)
        {
        }
    }

    public class SuperChannelTimeoutException : SuperChannelException
    {
        public SuperChannelTimeoutException()
            : base("Timeout waiting for a response on the super channel")
        {
        }
    }
}

namespace BranoMex.SDK
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading;
    using BranoMex.SDK.Helpers;

    /// <summary>Marks an ITypeActivator class, so the TypeManager knows it creates instances.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ActivatorAttribute : Attribute
    {
    }

    public abstract class TypeActivator : ITypeActivator
    {
        public abstract object CreateInstance();
    }

    /// <summary>Properties marked with it are neither written nor read by the Serializer.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class DontStreamAttribute : Attribute
    {
    }

    /// <summary>Names the RODL file an assembly was generated from.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
    public sealed class RODLFileAttribute : Attribute
    {
        public RODLFileAttribute(string name, string id)
        {
            Name = name;
            ID = id;
        }

        public string Name { get; private set; }
        public string ID { get; private set; }
    }

    /// <summary>Marks the client channel classes.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ClientChannelAttribute : Attribute
    {
    }

    public interface ICodeFirstTypeConverter
    {
        object ConvertToSupportedType(object value);
        object ConvertFromSupportedType(object value);
    }

    /// <summary>
    /// A type the serializers stream as another, supported type, through its converter.
    /// </summary>
    public class CodeFirstTypeConverterRegistration
    {
        public CodeFirstTypeConverterRegistration(Type supportedType, ICodeFirstTypeConverter converter)
        {
            SupportedType = supportedType;
            Converter = converter;
        }

        public Type SupportedType { get; private set; }
        public ICodeFirstTypeConverter Converter { get; private set; }
    }

    /// <summary>
    /// Finds the types of the loaded assemblies by name and creates them, through their
    /// activators where they have one.
    /// </summary>
    public static class TypeManager
    {
        /// <summary>
        /// Guards every dictionary and fScanned. ScanAssemblies runs only while it is held.
        /// </summary>
        private static readonly object fLock = new object();
        /// <summary>
        /// Each type is keyed by both its Name and its FullName, case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, Type> fTypes = new Dictionary<string, Type>(StringComparer.Ordinal);
        private static readonly Dictionary<string, ITypeActivator> fActivators = new Dictionary<string, ITypeActivator>(StringComparer.Ordinal);
        /// <summary>
        /// Case-insensitive, matching how FindAliasedType compares aliases.
        /// </summary>
        private static readonly Dictionary<string, Type> fAliasOverrides = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Assemblies already indexed. Assemblies loaded later are picked up on the next lookup
        /// miss.
        /// </summary>
        private static readonly HashSet<Assembly> fScanned = new HashSet<Assembly>();

        private static readonly string[] fStandardTypes = new string[] {
            "Integer", "DateTime", "Double", "Currency", "Decimal", "Guid", "WideString", "AnsiString",
            "Utf8String", "Int64", "Boolean", "Variant", "Binary", "Xml", "XsDateTime" };

        private static readonly string[] fStandardNullableTypes = new string[] {
            "NullableInteger", "NullableDateTime", "NullableDouble", "NullableCurrency", "NullableDecimal",
            "NullableGuid", "NullableInt64", "NullableBoolean" };

        public static IEnumerable<string> StandardTypes
        {
            get { return fStandardTypes; }
        }

        public static IEnumerable<string> StandardNullableTypes
        {
            get { return fStandardNullableTypes; }
        }

        private static void ScanAssemblies()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (fScanned.Contains(assembly))
                    continue;
                // Marked before the framework check, so core framework assemblies are looked at
                // once and never indexed.
                fScanned.Add(assembly);
                if (ReflectionHelpers.IsCoreFrameworkAssembly(assembly))
                    continue;
                foreach (var type in ReflectionHelpers.GetExportedTypes(assembly))
                {
                    // The first type seen with a short name keeps it. A later type with the same
                    // Name is found only by its FullName.
                    if (!fTypes.ContainsKey(type.Name))
                        fTypes.Add(type.Name, type);
                    if (type.FullName != null && !fTypes.ContainsKey(type.FullName))
                        fTypes.Add(type.FullName, type);
                }
            }
        }

        /// <summary>Finds a type of a loaded assembly by its name or full name; null when none.</summary>
        public static Type FindType(string name)
        {
            if (String.IsNullOrEmpty(name))
                return null;
            lock (fLock)
            {
                Type result;
                if (fTypes.TryGetValue(name, out result))
                    return result;
                // A miss rescans, indexing only the assemblies loaded since the last scan.
                ScanAssemblies();
                fTypes.TryGetValue(name, out result);
                return result;
            }
        }

        /// <summary>Maps a RODL data type name to its .NET type, else finds the type by name.</summary>
        public static Type FindAnyType(string name)
        {
            if (String.IsNullOrEmpty(name))
                return null;
            // Standard RODL names match ignoring case, and "string" is also accepted.
            switch (name.ToLowerInvariant())
            {
                case "integer": return typeof(int);
                case "datetime": return typeof(DateTime);
                case "double": return typeof(double);
                case "currency":
                case "decimal": return typeof(decimal);
                case "guid": return typeof(Guid);
                case "string":
                case "widestring":
                case "ansistring":
                case "utf8string": return typeof(string);
                case "int64": return typeof(long);
                case "boolean": return typeof(bool);
                case "variant": return typeof(object);
                case "binary": return typeof(BranoMex.SDK.Types.Binary);
                case "xml": return typeof(System.Xml.XmlNode);
                case "xsdatetime": return typeof(BranoMex.SDK.Types.XsDateTime);
                case "nullableinteger": return typeof(int?);
                case "nullabledatetime": return typeof(DateTime?);
                case "nullabledouble": return typeof(double?);
                case "nullablecurrency":
                case "nullabledecimal": return typeof(decimal?);
                case "nullableguid": return typeof(Guid?);
                case "nullableint64": return typeof(long?);
                case "nullableboolean": return typeof(bool?);
            }
            // With false, Type.GetType returns null instead of throwing for an unknown name.
            Type result = FindType(name) ?? Type.GetType(name, false);
            // RODL names an array after its element: "Utf8StringArray" is a Utf8String[].
            if (result == null && name.Length > 5 && name.EndsWith("Array", StringComparison.Ordinal))
            {
                // Recursion handles nesting: "IntegerArray" gives int[], and "IntegerArrayArray"
                // gives int[][]. This suffix check is case-sensitive, unlike the switch.
                Type element = FindAnyType(name.Substring(0, name.Length - 5));
                if (element != null)
                    result = element.MakeArrayType();
            }
            return result;
        }

        /// <summary>Registers the activator that creates instances of the given type.</summary>
        public static void AddType(Type type, ITypeActivator activator)
        {
            lock (fLock)
            {
                // This overwrites scanned entries. Later scans only add missing names, so a
                // registered type keeps its name.
                fTypes[type.Name] = type;
                if (type.FullName != null)
                    fTypes[type.FullName] = type;
                fActivators[type.Name] = activator;
                if (type.FullName != null)
                    fActivators[type.FullName] = activator;
            }
        }

        /// <summary>
        /// Creates an instance of the named class: through a registered activator, the activator
        /// class its Remotable attribute names, or its default constructor.
        /// </summary>
        public static object CreateInstance(string className)
        {
            ITypeActivator activator;
            lock (fLock)
                fActivators.TryGetValue(className, out activator);
            // The activator runs outside the lock.
            if (activator != null)
                return activator.CreateInstance();

            var type = FindType(className);
            if (type == null)
                throw new TypeLoadException(String.Format("Type '{0}' could not be found", className));

            var remotable = TypeHelpers.GetCustomAttribute<RemotableAttribute>(type, false);
            if (remotable != null && remotable.ActivatorClass != null)
            {
                activator = (ITypeActivator)Activator.CreateInstance(remotable.ActivatorClass);
                // Cached under the name asked for. Two threads may each create an activator, and
                // the one stored later stays.
                lock (fLock)
                    fActivators[className] = activator;
                return activator.CreateInstance();
            }
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Finds the type whose attribute of type T resolves to the alias; a type set for the alias
        /// by OverrideAliasedType wins.
        /// </summary>
        public static Type FindAliasedType<T>(string alias, Func<Type, T, string> resolver) where T : Attribute
        {
            lock (fLock)
            {
                Type result;
                if (fAliasOverrides.TryGetValue(alias, out result))
                    return result;
                ScanAssemblies();
                // The HashSet drops duplicates, because each type is stored under two names.
                foreach (var type in new HashSet<Type>(fTypes.Values))
                {
                    foreach (var attribute in TypeHelpers.GetCustomAttributes<T>(type, false))
                    {
                        // If several types resolve to the alias, which one is returned depends on
                        // dictionary order.
                        if (String.Equals(resolver(type, attribute), alias, StringComparison.OrdinalIgnoreCase))
                            return type;
                    }
                }
                return null;
            }
        }

        public static void OverrideAliasedType(string alias, Type type)
        {
            lock (fLock)
                fAliasOverrides[alias] = type;
        }
    }

    /// <summary>Creates the message class registered for a dispatcher path (bin, json, ...).</summary>
    public static class MessageTypeManager
    {
        public static IMessage CreateMessageForPath(string path)
        {
            // With no path, the default binary message is created.
            if (String.IsNullOrEmpty(path))
                return new BinMessage();
            // Dispatcher names match ignoring case.
            var type = TypeManager.FindAliasedType<MessageAttribute>(path, (t, a) => a.DispatcherName);
            if (type == null)
                throw new Exception("No message registered for the requested path: " + path);
            return (IMessage)Activator.CreateInstance(type);
        }
    }

    /// <summary>Disposes every object added to it that is disposable; used by generated code.</summary>
    public class ObjectDisposer : IDisposable
    {
        private readonly List<object> fObjects;

        public ObjectDisposer()
            : this(4)
        {
        }

        public ObjectDisposer(int capacity)
        {
            fObjects = new List<object>(capacity);
        }

        public void Add(object value)
        {
            fObjects.Add(value);
        }

        public void Dispose()
        {
            foreach (var value in fObjects)
                Dispose(value);
            // Cleared, so a second Dispose does nothing.
            fObjects.Clear();
        }

        private static void Dispose(object value)
        {
            if (value == null)
                return;
            // A disposable collection is disposed itself, not its items.
            var disposable = value as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
                return;
            }
            var list = value as IEnumerable;
            // Strings enumerate as chars, so they are skipped. Other collections are walked
            // recursively.
            if (list != null && !(value is string))
                foreach (var item in list)
                    Dispose(item);
        }
    }

    /// <summary>
    /// A fixed set of background threads (PooledThread) working off a queue of callbacks.
    /// </summary>
    public class ThreadPool : IThreadPool
    {
        internal readonly List<PooledThread> fThreads = new List<PooledThread>();
        /// <summary>
        /// Counts queued callbacks: one release per QueueItem, plus one per thread at Dispose.
        /// </summary>
        internal readonly Semaphore fSemaphore = new Semaphore(0, Int32.MaxValue);
        internal readonly Queue<ThreadPoolCallback> fQueue = new Queue<ThreadPoolCallback>();
        private readonly List<PooledThread> fOwned = new List<PooledThread>();
        /// <summary>
        /// Threads currently running a callback, changed through AdjustWorkingCount.
        /// </summary>
        private int fWorking;
        private int fMaxThreads;
        private bool fDisposed;

        public ThreadPool()
            : this(10)
        {
        }

        public ThreadPool(int maxThreads)
        {
            fMaxThreads = maxThreads;
        }

        public int MaxThreads
        {
            get { return fMaxThreads; }
            // Lowering the limit stops no running thread; it only prevents new ones.
            set { fMaxThreads = value; }
        }

        internal void AdjustWorkingCount(bool starting)
        {
            if (starting)
                Interlocked.Increment(ref fWorking);
            else
                Interlocked.Decrement(ref fWorking);
        }

        public void QueueItem(ThreadPoolCallback callback)
        {
            if (fDisposed)
                throw new ObjectDisposedException("ThreadPool");
            // Enqueued before the release, so the thread the semaphore wakes finds the item.
            lock (fQueue)
                fQueue.Enqueue(callback);
            lock (fOwned)
            {
                // A new thread starts when every running one is busy and the limit allows it.
                if (fOwned.Count < fMaxThreads && Thread.VolatileRead(ref fWorking) >= fOwned.Count)
                    fOwned.Add(new PooledThread(this));
            }
            fSemaphore.Release();
        }

        public void Dispose()
        {
            if (fDisposed)
                return;
            fDisposed = true;
            List<PooledThread> threads;
            // Copied under the lock, so Stop and Dispose run without holding it.
            lock (fOwned)
                threads = new List<PooledThread>(fOwned);
            foreach (var thread in threads)
                thread.Stop();
            // One release per thread wakes every waiting thread after Stop. Release(0) would throw
            // ArgumentOutOfRangeException, which is why the count is checked.
            if (threads.Count > 0)
                fSemaphore.Release(threads.Count);
            foreach (var thread in threads)
                thread.Dispose();
        }
    }
}
