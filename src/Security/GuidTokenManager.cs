/*
 * Singleton that maps tokens to principals through the Enterprise Library security cache.
 * ObtainToken and SaveToken store a GenericPrincipal built from a user name and roles, ExpireToken
 * drops it, and AttachToken looks a token up and installs its principal on the calling thread.
 */
using System.Security.Principal;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Security;

namespace GALBERIX.Monitoring.Utility.Security
{
    public class GuidTokenManager : ITokenManager
    {
        private static readonly GuidTokenManager m_Instance = new GuidTokenManager();

        private GuidTokenManager()
        {
        }

        public static GuidTokenManager Instance
        {
            get { return m_Instance; }
        }

        private ISecurityCacheProvider m_Cache;
        protected ISecurityCacheProvider SecurityCache
        {
            get
            {
                // The cache provider is fetched from SecurityCacheFactory's default configuration
                // on first use, not at construction.
                if (m_Cache == null)
                {
                    m_Cache = SecurityCacheFactory.GetSecurityCacheProvider();
                }
                return m_Cache;
            }
        }

        public IToken ObtainToken(string userName, string[] roles)
        {
            IPrincipal principal = CreatePrincipal(userName, roles);
            // The cache creates and returns a new token for the principal, whereas SaveToken
            // stores the principal under a token the caller supplies.
            return SecurityCache.SavePrincipal(principal);
        }

        public void SaveToken(IToken token, string userName, string[] roles)
        {
            IPrincipal principal = CreatePrincipal(userName, roles);
            SecurityCache.SavePrincipal(principal, token);
        }

        public void ExpireToken(IToken token)
        {
            SecurityCache.ExpireIdentity(token);
        }

        public void AttachToken(IToken token)
        {
            var principal = SecurityCache.GetPrincipal(token);
            if (principal == null)
            {
                throw new UnauthenticatedExeception(string.Format("Invalid token {0}.", token.Value));
            }

            // Code that runs later on this thread, such as ClientMessageInspector building its
            // user header, reads the principal from Thread.CurrentPrincipal.
            Thread.CurrentPrincipal = principal;
        }

        private IPrincipal CreatePrincipal(string userName, string[] roles)
        {
            IIdentity identity = new GenericIdentity(userName);
            IPrincipal principal = new GenericPrincipal(identity, roles);
            return principal;
        }
    }
}
