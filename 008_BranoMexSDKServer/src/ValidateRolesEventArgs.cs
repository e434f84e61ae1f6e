/*
 * Event data for a role check: the roles array is fixed after construction, and Allow starts from
 * the caller's default so a handler can grant or deny access.
 */
using System;

namespace BranoMex.SDK.Server
{
    public class ValidateRolesEventArgs : EventArgs
    {
        private string[] fRoles;
        private bool fAllow;

        /// <summary>
        /// Allow is set before the roles and depends only on allowByDefault, not on the contents of
        /// the array.
        /// </summary>
        public ValidateRolesEventArgs(string[] roles, bool allowByDefault)
        {
            fAllow = allowByDefault;
            fRoles = roles;
        }

        public string[] Roles
        {
            get { return fRoles; }
            private set { fRoles = value; }
        }

        public bool Allow
        {
            get { return fAllow; }
            set { fAllow = value; }
        }
    }
}
