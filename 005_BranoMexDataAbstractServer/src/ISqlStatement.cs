using System;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Collections;

namespace BranoMex.DataAbstract.Server
{
    namespace DASQL
    {
        /// <summary>
        /// A parsed DASQL statement that maps schema names to database names.
        /// </summary>
        public interface ISqlStatement
        {
            /// <summary>
            /// Lets callers branch on the kind of statement without casting to a concrete statement
            /// type.
            /// </summary>
            StatementType StatementType { get; }

            /// <summary>
            /// Gets the database table name (not the schema name)
            /// </summary>
            String DbTableName { get; }

            /// <summary>
            /// Return the database field name for a given schema name
            /// </summary>
            [System.Runtime.CompilerServices.IndexerName("DbFieldName")]
            String this[String schemaFieldName] { get; }

            /// <summary>
            /// Create a string that represents the DbTableName for a sql query.
            /// </summary>
            /// <param name="quoteIdentifier">A function to return a quoted identifier (used when the name includes . or /)</param>
            String GetDataSource(Func<String, String> quoteIdentifier);
        }
    }
}
