using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Parsing;
using BranoMex.DataAbstract.Utils;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;
using System.Xml.Serialization;
using BranoMex.SDK;
using System.IO.Compression;
#if UNIVERSAL
#endif

#if NETWINRT
using BranoMex.DataAbstract.Compat;
#endif

namespace BranoMex.DataAbstract.Utils
{
}
