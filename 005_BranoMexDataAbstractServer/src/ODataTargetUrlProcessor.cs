/*
 * Lets an event handler rewrite a parsed OData URL path. The first segment is passed as the table
 * name and the rest as filter values, and the handler's results are reassembled into a new path
 * array.
 */
using System;


namespace BranoMex.DataAbstract.Server
{
    #region ODataTargetUrlProcessor
    /// <summary>
    /// Helper object for ProcessTargetUrl event
    /// </summary>
    public class ODataTargetUrlProcessor
	{
		private readonly object _dispatcher;
		private readonly System.Guid _clientId;
		private readonly EventHandler<HttpProcessTargetUrlEventArgs> _processMethod;
		public ODataTargetUrlProcessor(
			object dispatcher,
			Guid clientId,
			EventHandler<HttpProcessTargetUrlEventArgs> processMethod)
		{
			_dispatcher = dispatcher;
			_clientId = clientId;
			_processMethod = processMethod;
		}

		public string[] ProcessUrl(string targetUrl, string[] fullPath)
		{
            // Without a handler, or with a null or empty path, the path is returned unchanged.
            if (_processMethod == null || fullPath == null)
                return fullPath;
			if (fullPath.Length == 0)
				return fullPath;
			var tableName = fullPath[0];
			var filterValues = new string[fullPath.Length - 1];
			for(int i=0;i<filterValues.Length;i++)
				filterValues[i] = fullPath[i + 1];
			var eargs = new HttpProcessTargetUrlEventArgs(this._clientId, targetUrl, tableName, filterValues);
			_processMethod(this._dispatcher, eargs);

			var res = new string[eargs.FilterValues.Length + 1];
			//workaround - ask schema url
			if (eargs.TableName.EndsWith("/$metadata", System.StringComparison.OrdinalIgnoreCase))
			{
				// A handler table name such as Orders/$metadata, matched in any case, is reduced
				// to $metadata.
				res[0] = "$metadata";
			}
			else
				res[0] = eargs.TableName;
			for(int i=0;i<eargs.FilterValues.Length;i++)
				res[i + 1] = eargs.FilterValues[i];
			return res;
		}
    }
    #endregion
}
