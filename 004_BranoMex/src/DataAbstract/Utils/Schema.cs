using BranoMex.DataAbstract.Parsing;
using BranoMex.DataAbstract.Utils;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;
using BranoMex.SDK;

#if NETWINRT
using BranoMex.DataAbstract.Compat;
#endif

#if SILVERLIGHT
using System.Windows;
#endif

namespace BranoMex.DataAbstract.Utils
{
}
