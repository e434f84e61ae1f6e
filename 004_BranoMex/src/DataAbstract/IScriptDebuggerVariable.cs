namespace BranoMex.DataAbstract {
	using System;
	using System.Data;

	using BranoMex.SDK;
	using BranoMex.SDK.Types;
	using BranoMex.DataAbstract.Server;
	using BranoMex.DataAbstract.Schema;
	using BranoMex.DataAbstract.Linq;
	using BranoMex.DataAbstract.Mapping;
	using BranoMex.DataAbstract.Xml;
	using BranoMex.DataAbstract.Json;
	using BranoMex.DataAbstract.Expressions;
	using BranoMex.DataAbstract.Collections;

	#if COMPACTFRAMEWORK
	using BranoMex.DataAbstract.ComponentModel;
	#endif

	#if CF
	using Direction = BranoMex.DataAbstract.Mapping.ParameterDirection;
	#else
	using Direction = System.Data.ParameterDirection;
	#endif

    public interface IScriptDebuggerVariable {

        string Name { get; }
        string Type { get; }
        string Value { get; }

    }
}
