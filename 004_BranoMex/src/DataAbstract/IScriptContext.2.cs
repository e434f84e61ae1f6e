namespace BranoMex.DataAbstract {
	using System.Data;

	using BranoMex.SDK;
	using BranoMex.SDK.Types;
	
	using BranoMex.DataAbstract;
	using BranoMex.DataAbstract.Schema;
	using BranoMex.DataAbstract.Mapping;
	using BranoMex.DataAbstract.Linq;
	using BranoMex.DataAbstract.Utils;
	using BranoMex.DataAbstract.Parsing;
	using BranoMex.DataAbstract.Xml;
	using BranoMex.DataAbstract.Json;
	using BranoMex.DataAbstract.Expressions;
	using BranoMex.DataAbstract.Collections;
	using BranoMex.DataAbstract.SQLMacros;

	#if !COMPACTFRAMEWORK
	#else
	using BranoMex.DataAbstract.ComponentModel;
	#endif

	#if CF
	using Direction = BranoMex.DataAbstract.Mapping.ParameterDirection;
	#else
	using Direction = System.Data.ParameterDirection;
	#endif

    public interface IScriptContext {

        bool IsServer { get; }
        IScriptSession Session { get; }
        BranoMex.DataAbstract.Schema.Schema Schema { get; }
        
    }
}
