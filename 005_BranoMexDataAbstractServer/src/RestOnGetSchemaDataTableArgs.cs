/*
 * Event data for looking up a schema table by name. The service and table name are read-only
 * inputs. A handler answers by assigning SchemaDataTable.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization.Formatters;
using BranoMex.SDK.Server;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Utils;



namespace BranoMex.DataAbstract.Server
{
    public class RestOnGetSchemaDataTableArgs : EventArgs
    {
        private readonly IDataAbstractLocalServiceAccess fService;
        private readonly string fDataTableName;
        private SchemaDataTable fSchemaDataTable;


        public RestOnGetSchemaDataTableArgs(IDataAbstractLocalServiceAccess service, string tableName)
        {
            fService = service;
            fDataTableName = tableName;
            // Starts as null, and it stays null for the caller if no handler resolves the table.
            fSchemaDataTable = null;
        }


        public IDataAbstractLocalServiceAccess Service { get { return fService; } }
        public string DataTableName { get { return fDataTableName; } }
        public SchemaDataTable SchemaDataTable { get { return fSchemaDataTable; } set { fSchemaDataTable = value; } }
    }
}
