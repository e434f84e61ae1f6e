/*
 * Event data that lets handlers rewrite how a REST target URL maps to a table. The client id and
 * URL are fixed. The table name and filter values can be replaced before the caller reads them
 * back.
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
    public class RestOnProcessTargetUrlArgs : EventArgs
    {
        private readonly Guid fClientId;
        private readonly string fTargetUrl;
        private string fTableName;
        private string[] fFilterValues;

        public RestOnProcessTargetUrlArgs(Guid clientId, string targetUrl, string tableName, string[] filterValues)
        {
            fClientId = clientId;
            fTargetUrl = targetUrl;
            fTableName = tableName;
            // Clone makes a shallow copy of the array, so a later change to the caller's array,
            // such as setting its element 0 to "7", does not appear here. A null array stays null.
            fFilterValues = filterValues == null ? null : (filterValues.Clone() as string[]);
        }


        public Guid ClientId { get { return fClientId; } }
        public string TargetUrl { get { return fTargetUrl; } }
        public string TableName { get { return fTableName; } set { fTableName = value; } }
        /// <summary>
        /// Unlike the constructor, the setter stores the given array itself without copying it.
        /// </summary>
        public string[] FilterValues { get { return fFilterValues; } set { fFilterValues = value; } }
    }
}
