namespace BranoMex.DataAbstract {
	using System.Data;

	using BranoMex.SDK;
	using BranoMex.SDK.Types;
	using BranoMex.DataAbstract.Server;
	using BranoMex.DataAbstract.Schema;
	using BranoMex.DataAbstract.Mapping;

	#if COMPACTFRAMEWORK
	using BranoMex.DataAbstract.ComponentModel;
	#endif

    public interface IServerScriptContext : IScriptContext {
        
        int ConnectionCount { get; }

        int CurrentConnection { get; set; }
        string CurrentConnectionName { get; set; }

        string CurrentConnectionType { get; }
        string CurrentConnectionString { get; }

        string GetConnectionName(int index);
        string GetConnectionType(int index);
        string GetConnectionString(int index);

        IDataReader Fetch(string sql, DataParameter[] parameters);
        IDataReader Fetch(string tableName, string[] fields, string whereXml, DataParameter[] parameters);

        void ApplyChanges(Delta delta);

        DataAdapter CreateDataAdapter();
        BaseCommand CreateCommandAdapter();

	}
}
