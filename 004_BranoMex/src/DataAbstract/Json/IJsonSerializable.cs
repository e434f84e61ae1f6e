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
using BranoMex.DataAbstract.Xml;
using BranoMex.DataAbstract.Json;
using BranoMex.DataAbstract.Collections;

#if (COMPACTFRAMEWORK && WindowsCE)
using BranoMex.Forms;
#endif

#if NETWINRT
using BranoMex.DataAbstract.Compat;
#endif

#if !SILVERLIGHT && !MONO && !NETCOREAPP
using Microsoft.CSharp.RuntimeBinder;
#endif

namespace BranoMex.Common.Json
{
	public interface IJsonSerializable {
		void LoadFromJson(string json);
		void LoadFromFile(string filename);
		void LoadFromStream(Stream stream);
		void SaveToJson(out string json);
		void SaveToFile(string filename);
		void SaveToStream(Stream stream);
	}
}
