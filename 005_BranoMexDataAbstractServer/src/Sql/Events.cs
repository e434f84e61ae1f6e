/*
 * Declares a table validation callback and a contract for statements that map schema field names
 * to database names.
 */
using System;
using System.Data;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.Sql
{
    public delegate void ValidateTableEventHandler(ValidateTableEventArgs e);

    public interface ISqlStatement
    {
        string GetDataSource(Func<string, string> quoteIdentifier);
        StatementType StatementType { get; }
        string DbTableName { get; }
        /// <summary>
        /// Sets the indexer's metadata name to DbFieldName instead of Item.
        /// </summary>
        [IndexerName("DbFieldName")]
        string this[string schemaFieldName] { get; }
    }
}
