using System.Linq.Expressions;
using BranoMex.SDK;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Server;
using BranoMex.DataAbstract.Linq;
using BranoMex.DataAbstract.Mapping;
using System.Runtime.CompilerServices;
using BranoMex.DataAbstract.Extension;
using BranoMex.DataAbstract.Collections;

#if NETWINRT
using BranoMex.DataAbstract.Compat;
#endif

namespace BranoMex.DataAbstract.Linq
{
    public enum OrderType
    {
		Ascending, 
		Descending
    }

}
