using System.Dynamic;
using System;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;
using BranoMex.SDK;
using BranoMex.DataAbstract.Linq;
using System.Linq.Expressions;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Mapping;
using BranoMex.SDK.Types;
using System.Runtime.Serialization.Formatters.Binary;
using BranoMex.DataAbstract.Json;
using System.Reflection;
using BranoMex.DataAbstract.Collections;

#if NETWINRT
using BranoMex.DataAbstract.Compat;
#endif

namespace BranoMex.DataAbstract.Xml
{
	public interface IXmlAttributeWithValue {
		String Name { get; }
		String Value { get; }
	}

	public interface IXmlAttributeValueProvider {
		string GetXmlAttributeValue(PropertyInfo property, string attributeName);
	}
}
