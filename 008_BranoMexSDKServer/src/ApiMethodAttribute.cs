using System;
using System.Net;
using BranoMex.SDK.Server.HttpApi;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The Api attribute for REST-ful service methods.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
  public class ApiMethodAttribute : ServiceMethodAttribute
  {
    #region Constructors

    /// <summary>
    /// Defaults are POST and 200 OK unless the attribute sets them otherwise.
    /// </summary>
    public ApiMethodAttribute()
    {
      HttpApiMethod = ApiRequestMethod.Post;
      HttpApiResult = HttpStatusCode.OK;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The allowed http method for this service method.
    /// </summary>
    public ApiRequestMethod HttpApiMethod { get; set; }

    /// <summary>
    /// The url path to use for the current service method.
    /// </summary>
    public string HttpApiPath { get; set; }

    /// <summary>
    /// List of tags to categorize the service method's api.
    /// </summary>
    public string[] HttpApiTags { get; set; }

    /// <summary>
    /// Operation ID for the documentation.
    /// </summary>
    public string HttpApiOperationId { get; set; }

    /// <summary>
    /// Api return result code.
    /// </summary>
    public HttpStatusCode HttpApiResult { get; set; }

    /// <summary>
    /// The name of the Api Request Model for the current service method.
    /// </summary>
    public string HttpApiRequestName { get; set; }

    #endregion
  }
}
