/*
 * Routes HTTP requests under a configured path prefix, which defaults to "/api". A request for the
 * prefix itself, with or without a trailing slash, gets an OpenAPI JSON description built from the
 * service definition. Every other request goes to an invoker that parses, routes, authenticates
 * and calls service methods. Activate builds that invoker, loads the routes, sets the parser
 * prefix and clears the metadata cache, so Process relies on Activate having run first. The
 * generated metadata is cached and reused until the next Activate.
 */
using System;
using System.Web;
using System.IO;
using BranoMex.SDK.Helpers;

#region HTTP API Server (Components) + Helpers
namespace BranoMex.SDK.Server
{
    using System.Diagnostics;
    using System.Drawing;

    /// <summary>
    /// HTTP API Dispatcher.
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(HttpServerChannel), "Glyphs.HttpFileDispatcher.png")]
    public class HttpApiDispatcher : ExtendedHttpDispatcher
    {
        #region Constants

        private const String DefaultPath = "/api";

        #endregion

        #region Fields

        /// <summary>
        /// Serializes rewinding and copying the shared cached metadata stream, so concurrent
        /// metadata requests cannot move its position under each other.
        /// </summary>
        private readonly Object _metadataSyncRoot;

        private readonly HttpApi.IApiRodlProvider _rodlProvider;
        private readonly HttpApi.IApiRequestParser _parser;
        private readonly HttpApi.IApiRouter _router;
        private readonly HttpApi.IApiServiceProvider _serviceProvider;
        /// <summary>
        /// Not readonly because each Activate rebuilds it with the authentication manager that is
        /// current at that time.
        /// </summary>
        private HttpApi.IApiInvoker _invoker;

        /// <summary>
        /// Copy of AuthenticationManager, or a default manager, taken at Activate; setting the
        /// property later has no effect until the next Activate.
        /// </summary>
        private HttpApi.IApiAuthenticationManager _authenticationManager;
        private String _metadataPath;
        private String _metadataContentType;
        /// <summary>
        /// Generated OpenAPI document; null means it has not been built yet, and Activate resets it
        /// so a changed path or route set is regenerated.
        /// </summary>
        private Stream _metadataCache;

        #endregion

        #region Constructors: Public

        /// <summary> Initializes a new HttpApiDispatcher instance for use in a Visual Studio designer. </summary>
        public HttpApiDispatcher() : base()
        {
            // The same provider feeds both the route provider and the metadata converter, so
            // served routes and published metadata come from one definition.
            _rodlProvider = new HttpApi.ApiRodlProvider();

            var routeParser = new HttpApi.ApiRouteParser();
            var routeProvider = new HttpApi.ApiRouteProvider(_rodlProvider, routeParser);
            _router = new HttpApi.ApiRouter(routeProvider);

            _parser = new HttpApi.ApiRequestParser();
            _serviceProvider = new HttpApi.ApiServiceProvider();

            _metadataSyncRoot = new Object();

            this.Path = DefaultPath;
        }

        #endregion

        #region Properties

        [System.ComponentModel.Browsable(false)]
        public HttpApi.IApiAuthenticationManager AuthenticationManager { get; set; }

        [System.ComponentModel.Browsable(true)]
        public String ApiName { get; set; }

        [System.ComponentModel.Browsable(true)]
        public String ApiVersion { get; set; }

        [System.ComponentModel.Browsable(true)]
        public String ApiHost { get; set; }

        #endregion

        #region Methods: Public

        /// <inheritdoc />
        public override void Activate()
        {
            _metadataCache = null;
            // Example: Path "/api/" gives "/api", and Path "/api" stays "/api".
            _metadataPath = this.Path.EndsWith("/", StringComparison.Ordinal) ? this.Path.Substring(0, this.Path.Length - 1) : this.Path;

            // The parser receives Path as configured, not the trimmed metadata path.
            _parser.SetPrefix(this.Path);
            _router.LoadApiRoutes();
            _authenticationManager = (AuthenticationManager != null) ? AuthenticationManager : new HttpApi.ApiDefaultAuthenticationManager();

            _invoker = new HttpApi.ApiInvoker(_router, _parser, _serviceProvider, _authenticationManager);
        }

        /// <inheritdoc />
        public override void Process(IServerChannelInfo context, IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData)
        {
            if (this.IsMetadataRequest(request))
            {
                this.ProvideServerMetadata(response, responseData);
            }
            else
            {
                this.InvokeServiceMethod(context, request, response, requestData, responseData);
            }
        }

        #endregion

        #region Methods: Private 

        private bool IsMetadataRequest(IHttpRequest request)
        {
            // Exact ordinal comparison: with Path "/api/", both "/api/" and "/api" match, but with
            // Path "/api" a request for "/api/" is not metadata and goes to the invoker.
            return (request.TargetUrl == this.Path) || (request.TargetUrl == _metadataPath);
        }

        private void ProvideServerMetadata(IHttpResponse response, Stream responseData)
        {
            // Cached path: only the in-memory copy happens under the lock, and writing to the
            // response happens outside it, so a slow client does not block other requests.
            if (_metadataCache != null)
            {
                Stream tempMetadataCache;
                lock (_metadataSyncRoot)
                {
                    _metadataCache.Seek(0, SeekOrigin.Begin);
                    tempMetadataCache = StreamHelpers.CopyStreamToStream(_metadataCache);
                }
                response.ContentType = _metadataContentType;
                StreamHelpers.CopyStreamToStream(tempMetadataCache, responseData);

                return;
            }

            var metadataCache = new MemoryStream(2048);
            var metadataSerializer = new HttpApi.OpenApiJsonSerializer(metadataCache);

            response.ContentType = metadataSerializer.ContentType;

            // The configured manager describes security in the metadata only if it also implements
            // IApiSecurityDefinition; otherwise the default manager's definition is used.
            var metadataAuthenticationContext = _authenticationManager as HttpApi.IApiSecurityDefinition;
            if (metadataAuthenticationContext == null)
            {
              metadataAuthenticationContext = new HttpApi.ApiDefaultAuthenticationManager();
            }

            var converter = new HttpApi.OpenApiRodlConverter(metadataSerializer, ApiName, ApiVersion, ApiHost, this.Path, _rodlProvider.GetRodl(), metadataAuthenticationContext);

            converter.Convert();

            // The serializer leaves the position at the end, so the stream is rewound before it is
            // copied out.
            metadataCache.Seek(0, SeekOrigin.Begin);
            StreamHelpers.CopyStreamToStream(metadataCache, responseData);

            // The content type is stored before the cache, so the cached branch, which only checks
            // the cache for null, finds it already set.
            _metadataContentType = metadataSerializer.ContentType;
            _metadataCache = metadataCache;
        }

        private void InvokeServiceMethod(IServerChannelInfo context, IHttpRequest request, IHttpResponse response, Stream requestData, Stream responseData)
        {
            _invoker.Invoke(context, request, response, requestData, responseData);
        }

        #endregion

    }


#endregion
}
