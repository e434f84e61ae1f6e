using System;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Collections;
using BranoMex.DataAbstract.Server.DASQL;

namespace BranoMex.DataAbstract.Server
{
    namespace DASQL
    {
        #region Event interfaces
        /// <summary>
        /// Hooks that a query validator raises so the service can check table access and add row
        /// filters.
        /// </summary>
        public interface IDataAbstractServiceQueryValidatorEvents
        {
            /// <summary>
            /// Called for each table a query touches so that access can be checked.
            /// </summary>
            void RaiseValidateSchemaTableAccessEvent(SchemaTableAccessRequest requestInfo);
            
            /// <summary>
            /// The event is raised when custom validator wants to change(or add) conditions to a where clause,
            /// </summary>
            /// <param name="tableName">Schema Name</param>
            /// <returns>The where clause which to be appended to the current where clause.</returns>
            Expressions.WhereExpression RaiseBeforeGetTableDataEvent(String tableName);
        }
        #endregion
    }
}
