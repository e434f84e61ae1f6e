/*
 * Wraps a required container object and loads or saves it as JSON text, a file or a stream. Each
 * call creates a new AdvancedJsonSerializer and forwards the container to it. Loading changes the
 * container in place, so keys absent from the input keep their current values.
 */
using System.IO;
using BranoMex.SDK.Json;
using BranoMex.SDK.Helpers;

namespace BranoMex.DataAbstract.Json {
    public class JsonSerializableAggregateObject : IJsonSerializable
    {
       private readonly object fContainer;

       public JsonSerializableAggregateObject(object container)
       {
            // A null container throws at construction, so every later call has an object to read
            // or fill.
            if (container == null)
               throw new Common.ROException("An aggregate object requires a container");
           
            fContainer = container;
       }
       
        public void LoadFromJson (string json)
        {
            var serializer = new AdvancedJsonSerializer ();
            serializer.DeserializeString(Container, json);	
        }

        public void LoadFromFile (string filename)
        {
             var serializer = new AdvancedJsonSerializer ();
             serializer.Deserialize (Container, filename);	            
        }

        public void LoadFromStream (Stream stream)
        {
             var serializer = new AdvancedJsonSerializer ();
             serializer.Deserialize (Container, stream);	
        }                      

        /// <summary>
        /// The text comes back through an out parameter rather than a return value.
        /// </summary>
        public void SaveToJson (out string json)
        {
            var serializer = new AdvancedJsonSerializer ();
            json = serializer.SerializeString(Container);	
        }

        public void SaveToFile (string filename)
        {
             var serializer = new AdvancedJsonSerializer ();
             serializer.Serialize (Container, filename);	
        }

        public void SaveToStream (Stream stream)
        {
             var serializer = new AdvancedJsonSerializer ();
             serializer.Serialize (Container, stream);	
        }      

        public object Container { get { return fContainer; } }
    }
}
