namespace BranoMex.DataAbstract {
	using System.Data;
	using System.Collections.ObjectModel;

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

    public interface IScriptSession {
        
        bool Available { get; }
        bool New { get; }
        bool Expired { get; }
        string ID { get; }
        int Timeout { get; }
        object this[string name] { get; set; }
        ReadOnlyCollection<string> Names { get; }

        string[] Roles { get; set; }
        void AddRole(string role);
        void RemoveRole(string role);
        bool HasRole(string role);
        
    }
}
