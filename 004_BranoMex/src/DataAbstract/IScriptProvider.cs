namespace BranoMex.DataAbstract {
	using System;
	using System.Data;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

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

    public interface IScriptProvider : IScriptDebugProvider {

        IScriptContext Context { get; set; }
        string ScriptName { get; set; }
        bool Debug { get; set; }

        // Script

        void LoadScript(string script);
        bool SupportsLanguage(string languageName);
        void Clear();
        void ClearScriptCache();

        // Command

        bool HasBeforeExecuteCommand { get; }
        void BeforeExecuteCommand(string sql, string commandName, DataParameter[] parameters);

        bool HasAfterExecuteCommand { get; }
        void AfterExecuteCommand(string sql, string commandName, DataParameter[] parameters, int rowsAffected);

        // Delta

        bool HasBeforeProcessDelta { get; }
        void BeforeProcessDelta(Delta delta);

        bool HasAfterProcessDelta { get; }
        void AfterProcessDelta(Delta delta);

        bool HasBeforeProcessDeltaChange { get; }
        void BeforeProcessDeltaChange(Delta delta, DeltaChange change, bool refreshed, ref bool canRemove);

        bool HasAfterProcessDeltaChange { get; }
        void AfterProcessDeltaChange(Delta delta, DeltaChange change, bool refreshed);

        bool HasProcessError { get; }
        void ProcessError(Delta delta, DeltaChange change, ref bool canContinue, ref Exception error);

        bool HasValidateDataTableAccess { get; }
        void ValidateDataTableAccess(string tableName, string[] parameterNames, object[] parameterValues, ref bool isAllowed);

        bool HasValidateDirectSQLAccess { get; }
        void ValidateDirectSQLAccess(string sql, string[] parameterNames, object[] parameterValues, ref bool isAllowed);

        bool HasValidateCommandAccess { get; }
        void ValidateCommandAccess(string commandName, string[] parameterNames, object[] parameterValues, ref bool isAllowed);

        bool HasUnknownSqlMacroIdentifier { get; }
        void UnknownSqlMacroIdentifier(string identifier, ref string value);

        // Transaction

        bool HasCreateTransaction { get; }
        void CreateTransaction();

        bool HasBeforeCommit { get; }
        void BeforeCommit();

        bool HasAfterCommit { get; }
        void AfterCommit();

        bool HasBeforeRollback { get; }
        void BeforeRollback();

        bool HasAfterRollback { get; }
        void AfterRollback();
           
        // Data

        bool HasBeforeGetData { get; }
        void BeforeGetData(string[] tables, TableRequestInfo[] requestInfo);

        bool HasAfterGetData { get; }
        void AfterGetData(string[] tables, TableRequestInfo[] requestInfo);

        // Events
        [IndexerName("HasOnNewRow")]
        bool this[string tableName] { get; }
        void OnNewRow(IRowHelper row);

        bool get_HasBeforePost(string tableName);
        void BeforePost(IRowHelper row);

        bool get_HasBeforeDelete(string tableName);
        void BeforeDelete(IRowHelper row);

        bool HasAfterLogin { get; }
        void AfterLogin();

        bool HasBeforeLogout { get; }
        void BeforeLogout();

        bool HasDoLogout { get; }
        void DoLogout();

        bool HasDoLogin { get; }
        bool DoLogin(IDictionary parameters);

    }
}
