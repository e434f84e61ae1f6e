/*
 * Lets a service check the roles a call requires.
 */
namespace BranoMex.SDK.Server
{
  public interface IRolesAwareService
  {
    void ServiceValidateRoles(string[] requiredRoles);
  }
}
