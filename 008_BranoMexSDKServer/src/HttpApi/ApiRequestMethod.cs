/*
 * HTTP verbs the API layer recognises, with Unknown as the default value.
 */
namespace BranoMex.SDK.Server.HttpApi
{
  public enum ApiRequestMethod
  {
    Unknown,
    Get,
    Post,
    Put,
    Delete,
  }
}
