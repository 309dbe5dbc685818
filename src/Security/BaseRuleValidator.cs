/*
 * Checks privileges against Thread.CurrentPrincipal. Subclasses list the roles and the user names
 * allowed for a privilege. Evaluate grants access when the principal holds any listed role or,
 * failing that, has any listed user name, and denies with UnauthorizedAccessException. A missing
 * principal, or an empty user name reached during the user check, throws ArgumentNullException
 * instead of denying.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Security.Principal;

namespace GALBERIX.Monitoring.Utility.Security
{
    /// <summary>
    /// Rule validator base class.
    /// </summary>
    public abstract class BaseRuleValidator<T> : IRuleValidator<T>
    {
        protected abstract IEnumerable<string> GetUsers(T privilege);

        protected abstract IEnumerable<string> GetRoles(T privilege);

        protected IPrincipal CurrentPrincipal
        {
            get
            {
                // Read fresh on every access, so the result follows whichever principal is set on
                // the calling thread at that moment.
                IPrincipal principal = Thread.CurrentPrincipal;
                if (principal == null)
                {
                    principal = null;
                }

                return principal;
            }
        }

        protected string CurrentUserName
        {
            get 
            { 
                // Null when there is no principal or no identity; DemandUsers treats null and
                // empty names alike.
                if (CurrentPrincipal == null || CurrentPrincipal.Identity == null)
                {
                    return null;
                }

                return CurrentPrincipal.Identity.Name; 
            }
        }

        public void Evaluate(T privilege)
        {
            // Roles are checked first, and user names only when no role matched. Example: roles
            // {Admin} and users {bob}; a principal named "BOB" outside Admin fails DemandRoles but
            // passes DemandUsers, so access is granted.
            IEnumerable<string> roles = GetRoles(privilege);
            bool hasPriviledgesByRoles = DemandRoles(roles);

            if (!hasPriviledgesByRoles)
            {
                IEnumerable<string> users = GetUsers(privilege);
                hasPriviledgesByRoles = DemandUsers(users);
            }

            if (!hasPriviledgesByRoles)
            {
                throw new UnauthorizedAccessException(
                    string.Format("Unauthorized access for user {0}.", CurrentUserName));
            }
        }

        private bool DemandRoles(IEnumerable<string> roles)
        {
            IPrincipal p = CurrentPrincipal;
            // Throws even when roles is null or empty, so Evaluate always needs a principal on the
            // thread.
            if (p == null)
            {
                throw new ArgumentNullException("Thread.CurrentPrincipal can't be null.");
            }

            if (roles != null)
            {
                foreach (string role in roles)
                {
                    if (p.IsInRole(role))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool DemandUsers(IEnumerable<string> users)
        {
            string userName = CurrentUserName;
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("Thread.CurrentPrincipal.Identity.Name can't be null or empty.");
            }

            if (users != null)
            {
                foreach (string user in users)
                {
                    // Ordinal comparison that ignores case, so "Bob" matches "bob"; a null entry
                    // in users never matches.
                    if (userName.Equals(user, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
