/*
 * Serves HTTP requests as a JSON interface to the tables in one Data Abstract service's schema.
 * Process first resolves a session id through TryAcquireSesssion, which takes it from a header,
 * invents one, or logs in with Basic-Auth credentials. It then hands the request to
 * ProcessDataRequest. That method maps the URL path to a schema table plus primary-key values and
 * turns GET, DELETE, PUT and POST into SimpleGetData or SimpleUpdateData calls on the service.
 * Subscribers to the public events can rewrite the target, supply the table, take over unmatched
 * requests or perform the login.
 */
namespace BranoMex.DataAbstract.Server
{
    /// Dispatcher for a REST interface to the tables of a service schema.
    
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Web;
    using System.Net;
    using BranoMex.DataAbstract;
    using BranoMex.DataAbstract.Schema;
    using BranoMex.SDK;
    using BranoMex.SDK.Server;
    using BranoMex.SDK.Exceptions;

    public class RestSchemaDispatcher : ExtendedHttpDispatcher
    {
        /// <summary>
        /// Maps Authorization header values to session ids, so repeated requests with the same
        /// credentials reuse one session. It also holds the SessionManager exposed below.
        /// </summary>
        private readonly HttpAuthenticationMapping _authenticationPool;
        /// <summary>
        /// Backing value for MaxRecords. It starts at 100 to match the DefaultValue attribute.
        /// </summary>
        private int _MaxRecords = 100;
        private const String SERVICE_NAME_NOT_ASSIGNED = "RestSchemaDispatcher.ServiceName property not assigned";
        private const String WRONG_SERVICE_TYPE = "Service does not implment ISimpleDataAbstractService: ";

        public RestSchemaDispatcher()
            : base()
        {
            this._authenticationPool = new HttpAuthenticationMapping();
            this.Path = "/rest";
        }

        /// Specifies the DataAbstract service to expose through this dispatcher.
        /// Based on the service's Schema Table definitions, requests from clients are mapped to Tables exposed by the result.
        /// (Services are implemented inside the Engine, which is created behind the scenes. Specify them by their Service Name.)
        [Category("Options")]
        public String ServiceName { get; set; }

        /// Limits the amount of records returned from a REST query to prevent too many rows being sent (and stressing your servers.)
        [DefaultValue(100)]
        [Category("Options")]
        public Int32 MaxRecords
        {
            get
            {
                return _MaxRecords;
            }

            set
            {
                _MaxRecords = value;
            }
        }

        /// When this service (which is Authentication-Capable, unlike the rest data dispatcher) looks up a session based on an incoming Basic-Auth header,
        /// it uses the information to log in. This is the name of the service it will check for credentials on.
        [Category("Authentication")]
        public String HttpAuthLoginServiceName { get; set; }

        /// When the client requests Basic Auth, send this realm to the client to choose a username/password.
        [Category("Authentication")]
        public String HttpAuthRealm { get; set; }

        /// <summary>
        /// Forwards to the authentication pool. It has no state of its own.
        /// </summary>
        [Browsable(false)]
        public ISessionManager SessionManager
        {
            get
            {
                return this._authenticationPool?.SessionManager;
            }
            set
            {
                if (this._authenticationPool != null)
                {
                    this._authenticationPool.SessionManager = value;
                }
            }
        }

        /// <summary>
        /// A null backing field means there are no subscribers. TryAcquireSesssion and
        /// ProcessDataRequest test these fields to choose their built-in fallback.
        /// </summary>
        private EventHandler<HttpLoginEventArgs> _OnLoginNeeded;
        public event EventHandler<HttpLoginEventArgs> OnLoginNeeded
        {
            add
            {
                this._OnLoginNeeded = System.Delegate.Combine(this._OnLoginNeeded, value) as EventHandler<HttpLoginEventArgs>;
            }
            remove
            {
                this._OnLoginNeeded = System.Delegate.Remove(this._OnLoginNeeded, value) as EventHandler<HttpLoginEventArgs>;
            }
        }
        private EventHandler<HttpUnknownRequestEventArgs> _OnUnknownRequest;
        public event EventHandler<HttpUnknownRequestEventArgs> OnUnknownRequest
        {
            add
            {
                this._OnUnknownRequest = System.Delegate.Combine(this._OnUnknownRequest, value) as EventHandler<HttpUnknownRequestEventArgs>;
            }
            remove
            {
                this._OnUnknownRequest = System.Delegate.Remove(this._OnUnknownRequest, value) as EventHandler<HttpUnknownRequestEventArgs>;
            }
        }
        private EventHandler<HttpProcessTargetUrlEventArgs> _OnProcessTargetUrl;
        public event EventHandler<HttpProcessTargetUrlEventArgs> OnProcessTargetUrl
        {
            add
            {
                this._OnProcessTargetUrl = System.Delegate.Combine(this._OnProcessTargetUrl, value) as EventHandler<HttpProcessTargetUrlEventArgs>;
            }
            remove
            {
                this._OnProcessTargetUrl = System.Delegate.Remove(this._OnProcessTargetUrl, value) as EventHandler<HttpProcessTargetUrlEventArgs>;
            }
        }
        private EventHandler<HttpSchemaDataTableRequestEventArgs> _OnGetSchemaDataTable;
        public event EventHandler<HttpSchemaDataTableRequestEventArgs> OnGetSchemaDataTable
        {
            add
            {
                this._OnGetSchemaDataTable = System.Delegate.Combine(this._OnGetSchemaDataTable, value) as EventHandler<HttpSchemaDataTableRequestEventArgs>;
            }
            remove
            {
                this._OnGetSchemaDataTable = System.Delegate.Remove(this._OnGetSchemaDataTable, value) as EventHandler<HttpSchemaDataTableRequestEventArgs>;
            }
        }

        /// <summary>
        /// Header names are tried in order: clientid, then sessionid, then session. The first
        /// non-empty value must parse as a Guid. With none present the result is Guid.Empty, which
        /// TryAcquireSesssion reads as "no session".
        /// </summary>
        private Guid GetRequestSessionId(IHttpRequest request)
        {
            var sessionIdString = request.Header["clientid"];
            if (String.IsNullOrEmpty(sessionIdString))
            {
                sessionIdString = request.Header["sessionid"];
            }
            if (String.IsNullOrEmpty(sessionIdString))
            {
                sessionIdString = request.Header["session"];
            }

            if (!String.IsNullOrEmpty(sessionIdString))
            {
                return new Guid(sessionIdString);
            }
            else
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Only sets status 200. Nothing is written to the body.
        /// </summary>
        protected void WriteEmptyOk(IHttpResponse response, Stream responseData)
        {
            response.HttpCode = HttpStatusCode.OK;
        }

        /// <summary>
        /// The path is HTML-encoded before it goes into the HTML body of the 404.
        /// </summary>
        protected void WriteRecordNotFound(string path, IHttpResponse response, Stream responseData)
        {
            response.HttpCode = HttpStatusCode.NotFound;
            var bytes = System.Text.UTF8Encoding.UTF8.GetBytes($"<font size=\"7\">404 Not Found</font><br />The record specified was not found in \"{HttpUtility.HtmlEncode(path)}\".");
            responseData.Write(bytes, 0, bytes.Length);
        }

        protected void WriteDataTableNotFound(string table, IHttpResponse response, Stream responseData)
        {
            response.HttpCode = HttpStatusCode.NotFound;
            var bytes = System.Text.UTF8Encoding.UTF8.GetBytes($"<font size=\"7\">404 Not Found</font><br />The datatable \"{HttpUtility.HtmlEncode(table)}\" does not exist in the schema.");
            responseData.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The error text is written as-is, UTF-8 encoded, with status 500.
        /// </summary>
        protected void WriteError(string error, IHttpResponse response, Stream responseData)
        {
            response.HttpCode = HttpStatusCode.InternalServerError;
            var bytes = System.Text.UTF8Encoding.UTF8.GetBytes(error);
            responseData.Write(bytes, 0, bytes.Length);
        }

        protected void WriteNotAuthorized(IHttpResponse response, Stream responseData)
        {
            response.HttpCode = HttpStatusCode.Unauthorized;
            var bytes = System.Text.UTF8Encoding.UTF8.GetBytes("You are not authorized to access this url.");
            responseData.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Processes login requests. Mainly used if HttpAuthLoginServiceName is set.</summary>
		/// <returns>If true, continue. Fales means we already wrote a response.</returns>
		protected virtual bool TryAcquireSesssion(IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData, out Guid sessionId, out bool releaseSession)
        {
            // releaseSession starts false and becomes true only once a new login session is
            // created. Process releases the pooled mapping only in that case.
            sessionId = this.GetRequestSessionId(request);
            releaseSession = false;
            if (sessionId != Guid.Empty)
            {
                //We have a session, no more info needed.
                return true;
            }
            else if (String.IsNullOrEmpty(this.HttpAuthLoginServiceName) && this._OnLoginNeeded == null)
            {
                //We have no session, but login is not required, so just make one up.
                sessionId = Guid.NewGuid();
                // Without a login service or login handler, every request that has no session
                // header gets a fresh random session id.
                return true;
            }
            else
            {
                //We don't have a session, but have to get one from the client.
                response.Header["WWW-Authenticate"] = String.Format("Basic realm=\"{0}\"", this.HttpAuthRealm);
                // The WWW-Authenticate challenge is placed on the response before checking for
                // credentials. It therefore also goes out with the 401 or any later response on
                // this path.
                if (!request.UsesAuthentication)
                {
                    this.WriteNotAuthorized(response, responseData);
                    return false;
                }
                else
                {
                    // Credentials already mapped to a session are reused without logging in again.
                    sessionId = this._authenticationPool.AcquireGuid(request.Header["Authorization"]);
                    if (sessionId != Guid.Empty)
                    {
                        return true;
                    }

                    // A new id is created before login so that the handler or login service runs
                    // under the session the request will use.
                    sessionId = Guid.NewGuid();
                    releaseSession = true;
                    try
                    {
                        var loginOk = false;
                        // A login handler takes precedence over HttpAuthLoginServiceName. The
                        // service name is consulted only when no handler is subscribed.
                        if (this._OnLoginNeeded != null)
                        {
                            var loginEventArgs = new HttpLoginEventArgs(request, sessionId);
                            this._OnLoginNeeded(this, loginEventArgs);
                            loginOk = loginEventArgs.LoginSuccessful;
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(this.HttpAuthLoginServiceName))
                            {
                                throw new DAException("HttpAuthLoginService not set");
                            }
                            var loginService = Engine.AcquireLocalService(this.HttpAuthLoginServiceName, sessionId);
                            try
                            {
                                if (!(loginService is IBaseLoginService))
                                {
                                    throw new DAException("HttpAuthLoginService does not implement IBaseLoginService");
                                }
                                // Credentials are passed to LoginEx as a semicolon-separated
                                // string with UserID and Password keys.
                                var ssData = new BranoMex.SDK.SemicolonSeparatedString();
                                ssData["UserID"] = request.AuthUsername;
                                ssData["Password"] = request.AuthPassword;
                                loginOk = (loginService as IBaseLoginService).LoginEx(ssData.ToString());
                            }
                            finally
                            {
                                // The login service is released in finally, so it is returned to
                                // the engine even when the type check or LoginEx throws.
                                Engine.ReleaseLocalService(loginService, sessionId);
                            }
                        }
                        if (!loginOk)
                        {
                            this.WriteNotAuthorized(response, responseData);
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure during login, including a missing or wrong login service,
                        // becomes a 500 response carrying the exception message. The method
                        // returns false so Process stops.
                        this.WriteError(e.Message, response, responseData);
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Releases the credential mapping only for sessions this dispatcher created during a
        /// Basic-Auth login. Process performs the same release inline.
        /// </summary>
        protected virtual void ReleaseSession(IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData, Guid sessionId, bool releaseSession)
        {
            if (releaseSession)
            {
                this._authenticationPool.ReleaseGuid(request.Header["Authorization"], sessionId);
            }
        }

        /// <summary>
        /// Reports the missing session through WriteError, so the status is 500 rather than 404.
        /// </summary>
        protected virtual void WriteSessionNotFound(IHttpResponse response, Stream responseData)
        {
            this.WriteError("Session not found", response, responseData);
        }

        /// <summary>
        /// Splits the URL into table name and key values, then chooses a read, delete, update or
        /// insert by HTTP method. The service is held under sessionId for the whole call and
        /// released in the finally block.
        /// </summary>
        protected virtual void ProcessDataRequest(IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData, Guid sessionId)
        {
            if (String.IsNullOrEmpty(this.ServiceName))
            {
                throw new DAException(SERVICE_NAME_NOT_ASSIGNED);
            }
            // The cast to IDataAbstractLocalServiceAccess is a hard cast. The
            // ISimpleDataAbstractService check below uses "as" so that it can raise a DAException
            // naming the service.
            IDataAbstractLocalServiceAccess serviceAccess = (IDataAbstractLocalServiceAccess)Engine.AcquireLocalService(this.ServiceName, sessionId);
            try
            {
                var service = serviceAccess as ISimpleDataAbstractService;
                if (service == null)
                {
                    throw new DAException(WRONG_SERVICE_TYPE + this.ServiceName);
                }

                // Example with Path "/rest": "/rest/Customers/5?x=1" has its query cut to
                // "/rest/Customers/5". The prefix is then stripped to "/Customers/5" and the
                // leading slash removed, giving "Customers/5".
                var targetUrlOriginal = request.TargetUrl;
                var targetUrl = targetUrlOriginal;
                if (targetUrl.Contains('?'))
                {
                    targetUrl = targetUrl.Substring(0, targetUrl.IndexOf('?'));
                }
                if (targetUrl.StartsWith(this.Path))
                {
                    targetUrl = targetUrl.Substring(this.Path.Length);
                }
                else if ((targetUrl + "/").StartsWith(this.Path))
                {
                    targetUrl = "";
                }
                if (targetUrl.StartsWith('/'))
                {
                    targetUrl = targetUrl.Substring(1);
                }
                // tableName keeps the whole remaining path, still URL-encoded, such as
                // "Customers/5". It is what the unknown-request event and the GET 404 message
                // receive.
                var tableName = targetUrl;
                string[] filterParams = null;
                // Everything after the first slash becomes the key values, each URL-decoded.
                // "Customers/5/A%20B" gives table "Customers" and values ["5", "A B"].
                var slash = targetUrl.IndexOf('/');
                if (slash >= 0)
                {
                    filterParams = targetUrl.Substring(slash + 1).Split('/');
                    for (var i = 0; i < filterParams.Length; i++)
                    {
                        filterParams[i] = HttpUtility.UrlDecode(filterParams[i]);
                    }
                    targetUrl = targetUrl.Substring(0, slash);
                }
                // The table part is decoded only after splitting, so an encoded slash inside a
                // name does not split it.
                targetUrl = HttpUtility.UrlDecode(targetUrl);

                // A subscriber may replace both the table name and the key values. Everything
                // below uses what it leaves in the event args.
                if (this._OnProcessTargetUrl != null)
                {
                    var httpProcessTargetUrlEventArgs = new HttpProcessTargetUrlEventArgs(sessionId, tableName, targetUrl, filterParams);
                    this._OnProcessTargetUrl(this, httpProcessTargetUrlEventArgs);
                    targetUrl = httpProcessTargetUrlEventArgs.TableName;
                    filterParams = httpProcessTargetUrlEventArgs.FilterValues;
                }

                SchemaDataTable dataTable = null;
                HttpSchemaDataTableRequestEventArgs eventArgs;
                if (this._OnGetSchemaDataTable != null)
                {
                    eventArgs = new HttpSchemaDataTableRequestEventArgs(serviceAccess, targetUrl);
                    this._OnGetSchemaDataTable(this, eventArgs);
                    dataTable = eventArgs.SchemaDataTable;
                }

                // A table supplied by OnGetSchemaDataTable wins. The schema lookup by name is only
                // the fallback.
                if (dataTable == null)
                {
                    dataTable = serviceAccess.ServiceSchema.FindDataset(targetUrl);
                }
                // With no table found, a subscribed OnUnknownRequest fully owns the response.
                // Otherwise a 404 naming the decoded table is written.
                if (dataTable == null)
                {
                    if (this._OnUnknownRequest != null)
                    {
                        this._OnUnknownRequest(this, new HttpUnknownRequestEventArgs(request, response, requestData, responseData, tableName));
                    }
                    else
                    {
                        this.WriteDataTableNotFound(targetUrl, response, responseData);
                    }
                    return;
                }
                var method = request.Method;

                // HEAD and GET are both answered with the same data read and JSON body.
                if ((method == "HEAD") || (method == "GET"))
                {
                    var reqInfo = new SimpleRequestInfo();
                    reqInfo.IncludeSchema = true;
                    reqInfo.SimpleMode = true;
                    // The row cap comes from MaxRecords, and schema information is requested
                    // together with the data.
                    reqInfo.MaxRecords = this.MaxRecords;
                    reqInfo.Table = dataTable.Name;
                    // A "filter" query parameter supplies a where clause. Key values from the path
                    // are ANDed onto it.
                    reqInfo.Where = HttpUtility.UrlDecode(request.GetQueryString("filter"));
                    if ((filterParams != null) && (filterParams.Length > 0))
                    {
                        var whereIndex = 0;
                        var whereCount = dataTable.Fields.Count;
                        for (var i = 0; i < whereCount; i++)
                        {
                            // Key values pair with primary-key fields in field order, and the loop
                            // stops once the values run out. Table fields (Id, Name, Sub) with
                            // keys Id and Sub and path values ["5", "x"] give "(Id='5') AND
                            // (Sub='x')". Single quotes inside a value are doubled.
                            if (dataTable.Fields[i].InPrimaryKey)
                            {
                                var where = "(" + dataTable.Fields[i].Name + "='" + filterParams[whereIndex].Replace("'", "''") + "')";
                                if (reqInfo.Where == null)
                                {
                                    reqInfo.Where = where;
                                }
                                else
                                {
                                    reqInfo.Where += " AND " + where;
                                }
                                whereIndex++;
                                if (whereIndex >= filterParams.Length)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // One request goes in, so only the first result is read.
                    var simpleDataResult = service.SimpleGetData(new[] { reqInfo })[0];
                    // A 404 is returned only when key values were given and nothing came back. A
                    // plain table listing with no rows still returns JSON.
                    if ((simpleDataResult == null || simpleDataResult.Data == null || simpleDataResult.Data.Length == 0) && (filterParams != null && filterParams.Length > 0))
                    {
                        this.WriteRecordNotFound(tableName, response, responseData);
                    }
                    else
                    {
                        var message = new JsonRestMessage();
                        // The flag passed to WriteTable is true only when key values were given
                        // and exactly one row came back.
                        message.WriteTable((SimpleDataResultEx)simpleDataResult, dataTable, (filterParams != null) && (filterParams.Length > 0) && (simpleDataResult.Data.Length == 1), responseData);
                        response.ContentType = message.ContentType;
                        return;
                    }
                }
                else if (request.Method == "DELETE")
                {
                    // A delete requires exactly one path value per primary-key field. For example,
                    // a table with two key fields needs "Table/a/b". Otherwise the request goes to
                    // OnUnknownRequest or gets a 404.
                    if (dataTable.Fields.PrimaryKeyFieldCount != (filterParams?.Length ?? 0))
                    {
                        if (this._OnUnknownRequest != null)
                        {
                            this._OnUnknownRequest(this, new HttpUnknownRequestEventArgs(request, response, requestData, responseData, tableName));
                        }
                        else
                        {
                            this.WriteRecordNotFound(targetUrl, response, responseData);
                        }
                        return;
                    }

                    // delete row
                    {
                        var delta = new SimpleDelta();
                        delta.TableName = dataTable.Name;
                        // The delta lists every table field. Its single row carries old values
                        // only at key positions, filled from the path values in field order, and
                        // leaves the other fields null.
                        delta.Fields = new String[dataTable.Fields.Count];
                        var filterIndex = 0;
                        delta.Rows = new[] { new SimpleDeltaChange() };
                        delta.Rows[0].Mode = SimpleDataMode.Delete;
                        delta.Rows[0].OldValues = new String[dataTable.Fields.Count];
                        for (var i = 0; i < delta.Fields.Length; i++)
                        {
                            delta.Fields[i] = dataTable.Fields[i].Name;
                            if (dataTable.Fields[i].InPrimaryKey)
                            {
                                delta.Rows[0].OldValues[i] = filterParams[filterIndex];
                                filterIndex++;
                            }
                        }

                        // Only the first row of a single result is checked for an error text. Any
                        // other outcome is answered with an empty 200.
                        var simpleDataDeltaResults = service.SimpleUpdateData(new[] { delta });
                        if ((simpleDataDeltaResults.Length == 1) && (simpleDataDeltaResults[0].Rows.Length != 0) && (simpleDataDeltaResults[0].Rows[0].Error?.Length ?? 0) > 0)
                        {
                            this.WriteError(simpleDataDeltaResults[0].Rows[0].Error, response, responseData);
                        }
                        else
                        {
                            this.WriteEmptyOk(response, responseData);
                        }
                    }
                }
                else if (request.Method == "PUT")
                {
                    // An update uses the same key-count check as DELETE before the request body is
                    // read.
                    if (dataTable.Fields.PrimaryKeyFieldCount != (filterParams?.Length ?? 0))
                    {
                        if (this._OnUnknownRequest != null)
                        {
                            this._OnUnknownRequest(this, new HttpUnknownRequestEventArgs(request, response, requestData, responseData, tableName));
                        }
                        else
                        {
                            this.WriteRecordNotFound(targetUrl, response, responseData);
                        }
                        return;
                    }

                    // update row
                    {
                        var message = new JsonRestMessage();
                        // The row data comes from the JSON body. OldValues is created if the body
                        // had none.
                        var delta = message.ReadDelta(requestData, dataTable, true);
                        var filterIndex = 0;
                        if (delta.Rows[0].OldValues == null)
                        {
                            delta.Rows[0].OldValues = new String[delta.Fields.Length];
                        }
                        // Field names are overwritten from the schema by index, so the delta's
                        // field order must match the table's. Path key values are placed only into
                        // the first row's OldValues.
                        for (var i = 0; i < delta.Fields.Length; i++)
                        {
                            delta.Fields[i] = dataTable.Fields[i].Name;
                            if (dataTable.Fields[i].InPrimaryKey)
                            {
                                delta.Rows[0].OldValues[i] = filterParams[filterIndex];
                                filterIndex++;
                            }
                        }

                        // Every row read from the body is forced to Update, whatever mode the body
                        // carried.
                        for (var i = 0; i < delta.Rows.Length; i++)
                        {
                            delta.Rows[i].Mode = SimpleDataMode.Update;
                        }

                        var deltaResults = service.SimpleUpdateData(new[] { delta });
                        if (deltaResults?.Length == 1)
                        {
                            // A non-empty error on the first result row becomes a 500. Otherwise
                            // the returned delta is written back as JSON. When the service does
                            // not return exactly one result, no body is written.
                            if ((deltaResults[0].Rows?.Length > 0) && (deltaResults[0].Rows[0].Error?.Length ?? 0) > 0)
                            {
                                this.WriteError(deltaResults[0].Rows[0].Error, response, responseData);
                                return;
                            }
                            message.WriteDelta(deltaResults[0], dataTable, responseData);
                        }
                    }
                }
                else if (request.Method == "POST")
                {
                    // insert row
                    {
                        var message = new JsonRestMessage();
                        // POST takes no key values from the path. The rows in the body are all
                        // forced to Insert mode.
                        var deltaChange = message.ReadDelta(requestData, dataTable, true);
                        if (deltaChange.Rows != null)
                        {
                            for (var i = 0; i < deltaChange.Rows.Length; i++)
                            {
                                deltaChange.Rows[i].Mode = SimpleDataMode.Insert;
                            }
                        }

                        var deltaChanges = service.SimpleUpdateData(new[] { deltaChange });
                        if (deltaChanges?.Length == 1)
                        {
                            if ((deltaChanges[0].Rows?.Length > 0) && (deltaChanges[0].Rows[0].Error?.Length ?? 0) > 0)
                            {
                                this.WriteError(deltaChanges[0].Rows[0].Error, response, responseData);
                                return;
                            }
                            // The Location header is built from Path, table name and the first
                            // row's new key values in field order. Path "/rest", table "Customers"
                            // and a new Id of 42 give "/rest/Customers/42".
                            var location = this.Path;
                            if (!location.EndsWith('/'))
                            {
                                location += "/";
                            }
                            location += dataTable.Name;
                            if (deltaChanges[0].Rows?.Length > 0)
                            {
                                for (var i = 0; i < dataTable.Fields.Count; i++)
                                {
                                    if (dataTable.Fields[i].InPrimaryKey)
                                    {
                                        location += "/" + deltaChanges[0].Rows[0].NewValues[i];
                                    }
                                }
                            }
                            response.Header["Location"] = location;
                            message.WriteDelta(deltaChanges[0], dataTable, responseData);
                        }
                    }
                }
                else if (this._OnUnknownRequest != null)
                {
                    this._OnUnknownRequest(this, new HttpUnknownRequestEventArgs(request, response, requestData, responseData, tableName));
                }
                else
                {
                    // With no OnUnknownRequest subscriber, any other method such as PATCH raises
                    // an exception that propagates out of Process.
                    throw new DAException("Unknown HTTP request method: " + request.Method);
                }
            }
            finally
            {
                // Runs on every exit path, including the early returns and thrown errors above.
                Engine.ReleaseLocalService(serviceAccess, sessionId);
            }
        }
        /// <summary>
        /// Entry point for each request. No data work happens unless a session was obtained, and on
        /// failure TryAcquireSesssion has already written the response.
        /// </summary>
        public override void Process(IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData)
        {
            var acquireResult = this.TryAcquireSesssion(request, response, requestData, responseData, out Guid sessionId, out bool releaseSession);
            if (!acquireResult)
            {
                return;
            }
            try
            {
                try
                {
                    this.ProcessDataRequest(request, response, requestData, responseData, sessionId);
                }
                catch (SessionNotFoundException)
                {
                    // Only SessionNotFoundException is turned into a response here. Other
                    // exceptions pass through after the finally block runs.
                    this.WriteSessionNotFound(response, responseData);
                }
            }
            finally
            {
                // The credential mapping is released after the request, and only for a session
                // created by a Basic-Auth login in this call.
                if (releaseSession)
                {
                    this._authenticationPool.ReleaseGuid(request.Header["Authorization"], sessionId);
                }
            }
        }
    }
}
