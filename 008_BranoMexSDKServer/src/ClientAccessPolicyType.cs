/*
 * Selects whether client access is refused to all, granted to all, or custom-defined.
 */
namespace BranoMex.SDK.Server
{
  public enum ClientAccessPolicyType
  {
    AllowNone,
    AllowAll,
    Custom,
  }
}
