/*
 * Event data for a target URL sent by one client; handlers may rewrite the table name and the
 * filter values.
 */
using System;

namespace BranoMex.DataAbstract.Server
{
	public class HttpProcessTargetUrlEventArgs : System.EventArgs
	{
		private readonly Guid fClientId;
		private readonly string fTargetUrl;
		private string fTableName;
		private string[] fFilterValues;

        public HttpProcessTargetUrlEventArgs(Guid clientId, string targetUrl, string tableName, string[] filterValues)
		{
			this.fClientId = clientId;
			this.fTargetUrl = targetUrl;
			this.fTableName = tableName;
            // The constructor keeps a shallow copy of the array, so later changes to the caller's
            // array don't show here, and null stays null; the setter stores the given array
            // without copying it.
            this.fFilterValues = filterValues?.Clone() as string[];
		}

		public Guid ClientId
		{
			get { return this.fClientId; }
		}

		public string TargetUrl
		{
			get { return this.fTargetUrl; }
		}

		public string TableName
		{
			get { return this.fTableName; }
			set { this.fTableName = value; }
		}

		public string[] FilterValues
		{
			get { return this.fFilterValues; }
			set { this.fFilterValues = value; }
		}
	}
}
