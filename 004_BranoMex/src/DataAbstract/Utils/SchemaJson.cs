#if COMPACTFRAMEWORK || SILVERLIGHT
#define NOJSONSERIALIZERSUPPORT
#endif

using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Parsing;
using BranoMex.DataAbstract.Utils;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;
using System.Xml.Serialization;
using BranoMex.SDK;
using System.Runtime.Serialization.Json;

#if NETWINRT
using BranoMex.DataAbstract.Compat;
#endif

#if UNIVERSAL
#endif

namespace BranoMex.DataAbstract.Utils
{
}
