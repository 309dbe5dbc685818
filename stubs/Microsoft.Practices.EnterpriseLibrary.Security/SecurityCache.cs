// Stand-in for Microsoft.Practices.EnterpriseLibrary.Security's security cache, which no package
// registry serves here: an in-process cache of principals keyed by token value, written from the
// calls that GuidTokenManager makes.
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Microsoft.Practices.EnterpriseLibrary.Security
{
    /// <summary>
    /// A token that identifies a cached principal.
    /// </summary>
    public interface IToken
    {
        /// <summary>
        /// The token's value.
        /// </summary>
        string Value { get; }
    }

    /// <summary>
    /// Saves, finds and expires principals by token.
    /// </summary>
    public interface ISecurityCacheProvider
    {
        /// <summary>
        /// Saves the principal under a new token and returns the token.
        /// </summary>
        IToken SavePrincipal(IPrincipal principal);

        /// <summary>
        /// Saves the principal under the given token.
        /// </summary>
        void SavePrincipal(IPrincipal principal, IToken token);

        /// <summary>
        /// Returns the principal saved under the token, or null when the token is unknown or expired.
        /// </summary>
        IPrincipal GetPrincipal(IToken token);

        /// <summary>
        /// Forgets the principal saved under the token.
        /// </summary>
        void ExpireIdentity(IToken token);
    }

    /// <summary>
    /// Hands out the process's security cache.
    /// </summary>
    public static class SecurityCacheFactory
    {
        private static readonly ISecurityCacheProvider m_Provider = new SecurityCacheProvider();

        /// <summary>
        /// Returns the process's security cache.
        /// </summary>
        public static ISecurityCacheProvider GetSecurityCacheProvider()
        {
            return m_Provider;
        }
    }

    /// <summary>
    /// A token whose value is a new Guid.
    /// </summary>
    internal class GuidToken : IToken
    {
        public GuidToken()
        {
            this.Value = Guid.NewGuid().ToString();
        }

        public string Value { get; private set; }
    }

    /// <summary>
    /// Principals kept in memory, keyed by token value.
    /// </summary>
    internal class SecurityCacheProvider : ISecurityCacheProvider
    {
        private readonly Dictionary<string, IPrincipal> m_Principals = new Dictionary<string, IPrincipal>();

        public IToken SavePrincipal(IPrincipal principal)
        {
            IToken token = new GuidToken();
            this.SavePrincipal(principal, token);
            return token;
        }

        public void SavePrincipal(IPrincipal principal, IToken token)
        {
            lock (this.m_Principals)
            {
                this.m_Principals[token.Value] = principal;
            }
        }

        public IPrincipal GetPrincipal(IToken token)
        {
            IPrincipal principal;
            lock (this.m_Principals)
            {
                this.m_Principals.TryGetValue(token.Value, out principal);
            }
            return principal;
        }

        public void ExpireIdentity(IToken token)
        {
            lock (this.m_Principals)
            {
                this.m_Principals.Remove(token.Value);
            }
        }
    }
}
