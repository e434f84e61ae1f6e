/*
 * Chooses JSON or XML as the serialization format, and Json is the zero default.
 */
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using BranoMex.DataAbstract.Json;

namespace BranoMex.Common.Xml
{
	public enum SerializableFormat {
		Json,
		Xml
	}
}
