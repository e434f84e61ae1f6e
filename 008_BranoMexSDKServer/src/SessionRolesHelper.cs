using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Role checks of a session: every required role must be held; a role written "!name" must not
  /// be held.
  /// </summary>
  public static class SessionRolesHelper
  {
    public static readonly string[] EmptyStringArray = new string[0];

    public static bool ValidateRoles(ISession session, string[] requiredRoles)
    {
      if (requiredRoles == null || requiredRoles.Length == 0)
        return true;
      var roles = session.Roles ?? EmptyStringArray;
      foreach (var role in requiredRoles)
      {
        if (role.StartsWith("!"))
        {
          if (Array.IndexOf(roles, role.Substring(1)) >= 0)
            return false;
        }
        else if (Array.IndexOf(roles, role) < 0)
          return false;
      }
      return true;
    }
  }
}
