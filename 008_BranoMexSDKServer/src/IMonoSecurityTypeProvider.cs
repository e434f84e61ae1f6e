/*
 * Resolves a type from its name.
 */
namespace BranoMex.SDK.Server
{
  internal interface IMonoSecurityTypeProvider
  {
    System.Type GetType(string typeName);
  }
}
