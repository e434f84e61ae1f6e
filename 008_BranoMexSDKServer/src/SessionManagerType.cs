/*
 * Where sessions are kept: in memory, in the Olympia service, or in a custom manager.
 */
namespace BranoMex.SDK.Server
{
  public enum SessionManagerType
  {
    Memory,
    Olympia,
    Custom,
  }
}
