using BranoMex.SDK;
using BranoMex.SDK.Types;
using BranoMex.SDK.Server;
using BranoMex.DataAbstract.Expressions;
using System.Linq.Expressions;
using BranoMex.DataAbstract.Schema;
using System.Xml.Serialization;
using BranoMex.DataAbstract.Server;
using BranoMex.DataAbstract.Linq;
using System.Runtime.CompilerServices;
using BranoMex.DataAbstract.Utils;
using BranoMex.DataAbstract.Mapping;
using BranoMex.DataAbstract.Collections;

#if NETWINRT
using BranoMex.DataAbstract.Compat;
#endif

namespace BranoMex.DataAbstract.Linq {
	public enum AggregateType
	{
		Count,
		Min,
		Max,
		Sum,
		Average
	}

	internal interface IDAApplyChangesCallback
	{
		void OnApplyChanges(LinqDataAdapter aSender);
	}
}
