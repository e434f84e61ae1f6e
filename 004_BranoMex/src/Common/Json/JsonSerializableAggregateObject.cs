/*
 * Wraps a non-null container object so it can be loaded from and saved to JSON text, files and
 * streams. Each method makes a new AdvancedJsonSerializer, which holds no state, and hands it the
 * container, so loads fill that same instance in place.
 */
using System.IO;
using BranoMex.Common.Json;

namespace BranoMex.Common.Json
{
    public class JsonSerializableAggregateObject : IJsonSerializable
    {
        private readonly object fContainer;
        /// <summary>
        /// Null is refused here, since every load and save would otherwise fail later on the
        /// container's type.
        /// </summary>
        public JsonSerializableAggregateObject(object container)
        {
            if (container == null)
                throw new ROException("An aggregate object requires a container");
            fContainer = container;
        }

        /// <summary>
        /// Only keys present in the text are set and list items are appended, so loading twice
        /// grows any list properties.
        /// </summary>
        public void LoadFromJson(string json)
        {
            var serializer = new AdvancedJsonSerializer();
            serializer.DeserializeString(Container, json);
        }

        public void LoadFromFile(string filename)
        {
            var serializer = new AdvancedJsonSerializer();
            serializer.Deserialize(Container, filename);
        }

        public void LoadFromStream(Stream stream)
        {
            var serializer = new AdvancedJsonSerializer();
            serializer.Deserialize(Container, stream);
        }

        public void SaveToJson(out string json)
        {
            var serializer = new AdvancedJsonSerializer();
            json = serializer.SerializeString(Container);
        }

        public void SaveToFile(string filename)
        {
            var serializer = new AdvancedJsonSerializer();
            serializer.Serialize(Container, filename);
        }

        public void SaveToStream(Stream stream)
        {
            var serializer = new AdvancedJsonSerializer();
            serializer.Serialize(Container, stream);
        }
        public object Container { get { return fContainer; } }
    }
}
