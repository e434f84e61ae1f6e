using System.Dynamic;
using System.IO;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;
using BranoMex.SDK;
using BranoMex.DataAbstract.Linq;
using System.Linq.Expressions;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Mapping;
using BranoMex.SDK.Types;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using BranoMex.DataAbstract.Collections;

#if NETWINRT
using BranoMex.DataAbstract.Compat;
#endif

namespace BranoMex.Common.Xml
{
	public interface IXmlSerializable {
		void LoadFromXml(XmlNode xml);
		void LoadFromFile(string filename);
		void LoadFromStream(Stream stream);
		void SaveToXml(XmlNode xml);
		void SaveToFile(string filename);
		void SaveToStream(Stream stream);
	}

	public enum XmlItemNamingOptions {
		PreserveClassName,
		UseCustomName
	}

	public enum XmlListGroupingOptions {
		GroupUnderRoot,
		GroupUnderNode
	}
}
