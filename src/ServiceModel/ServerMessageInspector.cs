/*
 * Inspects each incoming request before dispatch: it reads an optional UserSoapHeader, checks its
 * token against the requested action, and either throws or sets the thread's UI culture and
 * principal for the call. A token passes when configuration turns validation off or the action is
 * in the exempt list; otherwise it must be non-empty and known to UserCacheManager. Failures are
 * counted per token in a static dictionary shared by every inspector and guarded by locking it,
 * and from the sixth failure of the same token on a different exception type is thrown. Replies
 * pass through untouched.
 */
namespace GALBERIX.Monitoring.Utility.ServiceModel
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Security.Authentication;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;
    using System.Threading;
    using System.Xml;

    using GALBERIX.Monitoring.Utility.Configurations;
    using GALBERIX.Monitoring.Utility.ExceptionProcess;
    using GALBERIX.Monitoring.Utility.Security;

    #endregion

    internal class ServerMessageInspector : IDispatchMessageInspector
    {
        #region Constants and Fields

        /// <summary>
        /// Entries without a trailing slash exempt one operation by matching the end of the action;
        /// entries ending in a slash exempt every operation directly under that contract.
        /// </summary>
        private static readonly string[] m_ExceptionActions = new[]
                                                                  {
                                                                      "/IAuthorityService/Login", 
                                                                      "/IAuthorityService/LoginWithIP", 
                                                                      "/IAuthorityService/DataBaseConnectStatus", 
                                                                      "/IConfigMonitoringCenter/GetCenterConfig", 
                                                                      "/IConfigMonitoringCenter/GetRootCenterId", 
                                                                      "/IConfigMonitoringCenter/GetLowerLeverCenters",
                                                                      "/IActiveMonitorUnitService/GetMonitorUnitState",
                                                                      "/IObjectSynchronizerService/",
                                                                      "/IHeartbeatService/",
                                                                      "/IDataAdapterService/"
                                                                  };

        /// <summary>
        /// Past this many tokens the fail counts start again, so tokens that never become valid do
        /// not fill the memory.
        /// </summary>
        private const int MAX_INVALID_TOKENS = 10000;

        private static Dictionary<string, int> m_TokenInvalidCount = new Dictionary<string, int>();//Record the fail count of each token. Up to 5 fails return authenticate exception, more fails return max authenticate exception

        private global::Common.Logging.ILog m_Log = global::Common.Logging.LogManager.GetLogger("ApplicationServer");

        #endregion

        #region IDispatchMessageInspector Members

        object IDispatchMessageInspector.AfterReceiveRequest(
            ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            UserSoapHeader header = null;

            // FindHeader returns a negative index when the header is absent; header then stays
            // null and the request is checked with an empty token.
            int headerIndex = request.Headers.FindHeader("UserSoapHeader", CustomHeaderNames.HeaderNamespace);
            if (headerIndex >= 0)
            {
                XmlDictionaryReader reader = request.Headers.GetReaderAtHeader(headerIndex);
                header = UserSoapHeader.FromReader(reader);
            }

            {
                // A missing header or token becomes the empty string, which is also the dictionary
                // key, so all header-less failures share one counter.
                var token = header == null || header.Token == null ? string.Empty : header.Token;

                string action = request.Headers.Action;
                bool result = this.ValidateToken(action, token);
                if (result == false)
                {
                    int invalidCount;
                    lock (m_TokenInvalidCount)
                    {
                        if (!m_TokenInvalidCount.ContainsKey(token))
                        {
                            // The table is emptied only when a new token would push it past
                            // MAX_INVALID_TOKENS; e.g. at 10000 entries an unseen token clears
                            // every count and starts itself at 1.
                            if (m_TokenInvalidCount.Count >= MAX_INVALID_TOKENS)
                            {
                                m_TokenInvalidCount.Clear();
                            }

                            m_TokenInvalidCount[token] = 1;
                        }
                        else
                        {
                            m_TokenInvalidCount[token]++;
                        }

                        invalidCount = m_TokenInvalidCount[token];
                    }

                    // Counts 1 to 5 give an AuthenticationException carrying the action; 6 and
                    // above give the derived overflow exception, so a handler for
                    // AuthenticationException catches both.
                    if (invalidCount > 5)
                    {
                        throw new TokenInvalidCountOverFlowException();
                    }

                    throw new AuthenticationException(action);
                }

                if (header != null && !string.IsNullOrEmpty(header.Lan))
                {
                    // The header language must be a culture name the CultureInfo constructor
                    // accepts, otherwise it throws here after the token already passed.
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(header.Lan);
                }

                if (header != null)
                {
                    // The identity is named by the token and has no roles; without a header, as on
                    // exempt actions, the current principal is left as it was.
                    Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(token), null);
                }
            }

            return null;
        }

        /// <summary>
        /// Checks in this order: validation switched off passes, an exempt action passes, an empty
        /// token fails, and only then does the cache lookup, made up front, decide.
        /// </summary>
        private bool ValidateToken(string action, string token)
        {
            bool result = UserCacheManager.Instance.ContainsUser(token);
            if (ApplicationServerConfiguration.Instance.ValidateToken == false)
            {
                return true;
            }
            else
            {
                foreach (var specAction in m_ExceptionActions)
                {
                    if (IsExceptionAction(action, specAction))
                    {
                        return true;
                    }
                }

                if (string.IsNullOrEmpty(token))
                {
                    return false;
                }
            }

            return result;
        }

        /// <summary>
        /// Examples: "ns/IAuthorityService/Login" ends with "/IAuthorityService/Login" and matches;
        /// for "/IHeartbeatService/" the action "ns/IHeartbeatService/Ping" matches, but
        /// "ns/IHeartbeatService/Sub/Ping" does not, because a slash follows the prefix.
        /// Comparisons are ordinal and case-sensitive.
        /// </summary>
        private static bool IsExceptionAction(string action, string specAction)
        {
            if (string.IsNullOrEmpty(action))
            {
                return false;
            }

            if (!specAction.EndsWith("/", StringComparison.Ordinal))
            {
                return action.EndsWith(specAction, StringComparison.Ordinal);
            }

            int index = action.LastIndexOf(specAction, StringComparison.Ordinal);
            return index >= 0 && action.IndexOf('/', index + specAction.Length) < 0;
        }

        void IDispatchMessageInspector.BeforeSendReply(ref Message reply, object correlationState)
        {
            return;
        }
        #endregion
    }

    /// <summary>
    /// Raised instead of a plain AuthenticationException once a token has failed more than five
    /// times.
    /// </summary>
    public class TokenInvalidCountOverFlowException : AuthenticationException
    {
    }
}
