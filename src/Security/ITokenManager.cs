namespace GALBERIX.Monitoring.Utility.Security
{
    using Microsoft.Practices.EnterpriseLibrary.Security;

    /// <summary>
    /// Provides services for managing Tokens.
    /// </summary>
    public interface ITokenManager
    {
        /// <summary>
        /// Used to generate a new token for a caller.
        /// </summary>
        /// <param name="userName">The username the caller passed in.</param>
        /// <param name="roles">The roles the caller passed in.</param>
        /// <returns>
        /// Token to use in the future.
        /// </returns>
        IToken ObtainToken(string userName, string[] roles);

        /// <summary>
        /// Used to save off the generated token for future reference.
        /// </summary>
        /// <param name="token">The token the ITokenManager provided.</param>
        /// <param name="userName">The username the caller passed in.</param>
        /// <param name="roles">The roles the caller passed in.</param>
        void SaveToken(IToken token, string userName, string[] roles);

        /// <summary>
        /// Used to delete expired tokens from store.
        /// </summary>
        /// <param name="token">The Token that is to be expired by the manager.</param>
        void ExpireToken(IToken token);

        /// <summary>
        /// Based on the token returned, makes sure any future calls for caller will
        /// present the token to the pipeline.
        /// </summary>
        /// <param name="token">The token the ITokenManager provided.</param>
        void AttachToken(IToken token);
    }
}
