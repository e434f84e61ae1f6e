using System;
using System.Collections.Generic;
using System.Data;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
    /// <summary>
    /// A driver-neutral database connection that also tracks transaction state, credentials and
    /// driver metadata. Dispose it when finished.
    /// </summary>
    public interface IAbstractConnection : IDisposable
    {
        // Properties
        String ConnectionString { get; set; }
        
        /// <summary>
        /// Its unit is fixed by the driver that implements it, and this interface does not restrict
        /// its range.
        /// </summary>
        Int32 CommandTimeout { get; set; }
        
        /// <summary>
        /// Settable, so assigning it can open or close the connection as well as report its state.
        /// </summary>
        Boolean Connected { get; set; }
        
        String Name { get; }
        
        Boolean InTransaction { get; }
        
        String UserID { get; set; }
        
        String Password { get; set; }
        
        String DriverName { get; }
        
        IDictionary<String, String> DataProviderParams { get; }

        DatabaseProfile DatabaseProfile { get; }
        
        DataProviderInfo DataProviderInfo { get; }
        
        IDbTransaction CurrentTransaction { get; }
        
        /// <summary>
        /// An integer count, kept alongside InTransaction, which the BeginTransaction return value
        /// can be compared against.
        /// </summary>
        Int32 TransactionCount { get; }
        
        /// <summary>
        /// Settable by callers, so pooling code can stamp the time the connection was last handed
        /// out.
        /// </summary>
        DateTime LastUsed { get; set; }


        /// <summary>
        /// Starts a database transaction.
        /// </summary>
        /// <param name="isolationLevel">Specifies the TransactionIsolationLevel for this Transaction.</param>
        /// <remarks>Parallel transactions are not supported.</remarks>
        Int32 BeginTransaction(IsolationLevel isolationLevel);

        /// <summary>
        /// Starts a database transaction.
        /// </summary>
        /// <remarks>Parallel transactions are not supported.</remarks>
        Int32 BeginTransaction();

        /// <summary>
        /// Commits the database transaction.
        /// </summary>
        void CommitTransaction();

        /// <summary>
        /// Rolls back a transaction from a pending state.
        /// </summary>
        void RollbackTransaction();
        /// <summary>
        /// Uses the stored UserID and Password, while the overload below takes credentials
        /// explicitly.
        /// </summary>
        void Open();
        void Open(String userId, String password);
        void Close();
        /// <summary>
        /// Each of these list queries returns names as plain strings, with no schema or owner
        /// qualification implied by the type.
        /// </summary>
        List<String> GetDatabaseNames();
        List<String> GetTableNames();
        List<String> GetViewNames();
        List<String> GetStoredProcedureNames();


        /// <summary>
        /// Provides metadata for the fields for the selected table in the database
        /// </summary>
        /// <param name="tableText">Table Name or Select Statement</param>
        /// <param name="isTableNameProvided">true: tableText is table name. false: tableText is select statement</param>
        /// <param name="parameters">The parameters that is passed to the flexible syntax.</param>
        /// <returns></returns>
        SchemaFieldCollection GetTableFields(String tableText, Boolean isTableNameProvided, SchemaParameterCollection parameters);


        /// <summary>
        /// Provides schema information for the selected stored procedure or select statement
        /// </summary>
        /// <param name="commandText">Table or Store Procedure Name</param>
        /// <param name="isStoredProcedureNameProvided">Set it to true if the commandText is a stored procedure name and false if it is flexible command</param>
        /// <returns>A collection of parameters of the selected stored procedure name or select statement</returns>
        SchemaParameterCollection GetCommandParams(String commandText, Boolean isStoredProcedureNameProvided);
        
        /// <summary>
        /// Returns relationships for the whole database, since it takes no table filter.
        /// </summary>
        SchemaRelationshipCollection GetForeignKeys();
        
        List<String> GetGeneratorNames();
        
        /// <summary>
        /// Initializes an IDbCommand instance (before returning it back to the caller)
        /// </summary>
        /// <param name="sql">The Sql statement for this IDbCommannd.</param>
        /// <param name="commandType">CommandText or TableDirect.</param>
        IDbCommand NewCommand(String sql, System.Data.CommandType commandType = System.Data.CommandType.Text);


        /// <summary>
        /// Initializes an IDbCommand instance (before returning it back to the caller)
        /// </summary>
        /// <param name="sql">The Sql statement for this IDbCommand.</param>
        /// <param name="commandType">CommandText or TableDirect.</param>
        /// <param name="parameters">The parameters used by this IDbCommand</param>
        /// <param name="dynamicWhere">(Optional) Dynamic Where clause.</param>
        IDbCommand NewCommand(String sql, System.Data.CommandType commandType, SchemaParameterCollection parameters, String dynamicWhere);
        
        /// <param name="sql">Native SQL string used to build the DataTable</param>
        /// <param name="tableName">Name to give the DataTable in the DataSet</param>
        /// <param name="fillData">Fill the Table with Data?</param>
        /// <param name="fillSchema">Fill the Schema?</param>
        /// <returns>A prepared DataTable</returns>
        DataTable NewDataTable(String sql, String tableName, Boolean fillData = true, Boolean fillSchema = true);


        /// <param name="sql">Native SQL string used to build the DataTable</param>
        /// <param name="parameters">Parameters for the SQL string</param>
        /// <param name="tableName">Name to give the DataTable in the DataSet</param>
        /// <param name="fillData">Fill the Table with Data?</param>
        /// <param name="fillSchema">Fill the Schema?</param>
        /// <returns>A prepared DataTable</returns>
        DataTable NewDataTable(String sql, System.Data.Common.DbParameter[] parameters, String tableName, Boolean fillData = true, Boolean fillSchema = true);
        
        /// <summary>
        /// Converts a DataAbastract-style SQL query with named parameters to a native query for a datasource that only supports indexed parameters
        /// </summary>
        /// <param name="sql">The original query</param>
        /// <returns>The converted query</returns>
        String TranslateParameterizedSql(String sql);
        
        /// <summary>
        /// Re-arranges parameters inside of the command in accordance with driver's capabilities/restrictions
        /// </summary>
        /// <param name="command">Command to re-arrange parameters in</param>
        void RearrangeCommandParameters(IDbCommand command);
        
        /// <summary>
        /// Set the Value on an initialized DbParameter
        /// </summary>
        /// <param name="parameter">The Parameter</param>
        /// <param name="value">The value to set</param>
        void SetParameterValue(System.Data.IDataParameter parameter, Object value);
    }
}
