/*
 * Holds the process's online-user sessions in one lazily created, token-keyed dictionary guarded
 * by a reader-writer lock, plus static helpers that screen request text for SQL keywords. Token
 * lookups and updates refresh a user's LastUpdateTime. A one-shot timer, re-armed after each run,
 * calls Check every two minutes to remove users idle for more than five minutes. Unknown tokens or
 * principals resolve to a shared virtual user with id -1 and role -1. ProcessRequestMothed rejects
 * text that contains a fixed keyword list at word boundaries, or any semicolon, and can bracket
 * those keywords in stored text and strip the brackets again on output.
 */
namespace GALBERIX.Monitoring.Utility.Security
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Common.Logging;
    using Microsoft.Practices.EnterpriseLibrary.Security;
    using GALBERIX.Monitoring.Utility;

    public class UserCacheManager
    {
        /// <summary>
        /// Idle limit in minutes that Check compares against; a user last touched more than 5
        /// minutes ago is removed.
        /// </summary>
        private const int TIMEOUT_ACCOUNT = 5;
        private const int EACH_CHECK = 120000;
        /// <summary>
        /// When false, AddUser drops any existing session with the same LogonId and
        /// BusinessModuleType before storing the new one.
        /// </summary>
        private bool RepeatLogin;
        private ILog m_Log = LogManager.GetLogger("ApplicationServer");
        /// <summary>
        /// Guards m_CacheManager; the other methods look up or copy under the read lock, and only
        /// AddUser and RemoveUser take the write lock.
        /// </summary>
        private ReaderWriterLockSlim m_Locker = new ReaderWriterLockSlim();
        /// <summary>
        /// Sessions keyed by token; storing a user whose token is already present overwrites that
        /// entry.
        /// </summary>
        private Dictionary<string, UserOnline> m_CacheManager = new Dictionary<string, UserOnline>();
        private Timer m_CheckTimer;
        private static UserCacheManager m_Instance;
        private static object m_Sync = new object();
        /// <summary>
        /// Shared fallback returned for unknown tokens and principals; it is created in the
        /// constructor, so it exists once Instance has been read.
        /// </summary>
        private static UserOnline m_VirtualUser;

        /// <summary>
        /// Schedules a single callback after 120000 ms (two minutes); a period of -1 disables
        /// repeats, so Check re-arms the timer itself.
        /// </summary>
        private UserCacheManager()
        {
            this.m_CheckTimer = new Timer(new TimerCallback(this.Check));
            this.m_CheckTimer.Change(120000, -1);

            m_VirtualUser = new UserOnline() { Token = "VirtualUser", UserId = -1 };
            m_VirtualUser.Roles = new List<int>();
            m_VirtualUser.Roles.Add(-1);
        }

        /// <summary>
        /// The second null check inside the lock means that two first callers who both saw null
        /// still create only one instance, and so only one timer.
        /// </summary>
        public static UserCacheManager Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (m_Sync)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new UserCacheManager();
                        }
                    }
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// Uses the calling thread's principal name as the cache key; a missing or empty name, or a
        /// name that is not cached, yields the virtual user.
        /// </summary>
        public UserOnline CurrentUser
        {
            get
            {
                this.m_Locker.EnterReadLock();
                try
                {
                    string userName = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                    if (!string.IsNullOrEmpty(userName) && m_CacheManager.ContainsKey(userName))
                    {
                        return m_CacheManager[userName];
                    }
                    userName = Thread.CurrentPrincipal.Identity.Name;
                    if (!string.IsNullOrEmpty(userName) && m_CacheManager.ContainsKey(userName))
                    {
                        return m_CacheManager[userName];
                    }
                    else
                    {
                        return UserCacheManager.m_VirtualUser;
                    }
                }
                finally
                {
                    this.m_Locker.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Returns whether the token is cached and, if it is, refreshes its LastUpdateTime so that
        /// Check treats the user as active.
        /// </summary>
        public bool ContainsUser(string token)
        {
            bool ret = false;
            this.m_Locker.EnterReadLock();
            try
            {
                ret = this.m_CacheManager.ContainsKey(token);
                if (ret)
                {
                    UserOnline user = this.m_CacheManager[token];
                    user.LastUpdateTime = DateTime.Now;
                }
            }
            finally
            {
                this.m_Locker.ExitReadLock();
            }
            return ret;
        }

        public int GetOnlineUserCount()
        {
            return this.m_CacheManager.Count;
        }

        /// <summary>
        /// Copies the values under the read lock, so later adds and removes do not change the
        /// returned list; the UserOnline objects themselves are shared with the cache.
        /// </summary>
        public List<UserOnline> GetOnlineUsers()
        {
            List<UserOnline> result = new List<UserOnline>();
            this.m_Locker.EnterReadLock();
            try
            {
                foreach (UserOnline user in this.m_CacheManager.Values)
                {
                    result.Add(user);
                }
            }
            finally
            {
                this.m_Locker.ExitReadLock();
            }
            return result;
        }

        /// <summary>
        /// An unknown token makes the indexer throw KeyNotFoundException and a null token throws
        /// ArgumentNullException; the catch turns either into the virtual user. A found user gets
        /// its LastUpdateTime refreshed.
        /// </summary>
        public UserOnline GetUser(string token)
        {
            UserOnline user = null;
            this.m_Locker.EnterReadLock();
            try
            {
                user = this.m_CacheManager[token];
                user.LastUpdateTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                user = UserCacheManager.m_VirtualUser;
            }
            finally
            {
                this.m_Locker.ExitReadLock();
            }
            return user;
        }
        
        /// <summary>
        /// With RepeatLogin false, a prior session for the same LogonId and BusinessModuleType is
        /// first removed by its token, so at most one login per user and module stays cached. For
        /// example, logging in again with a new token replaces the old token's entry. Find returns
        /// only the first match.
        /// </summary>
        public void AddUser(UserOnline user)
        {
            this.m_Locker.EnterWriteLock();
            try
            {
                if (!this.RepeatLogin)
                {
                    List<UserOnline> users = new List<UserOnline>(this.m_CacheManager.Values);
                    UserOnline olduser = users.Find(o => o.LogonId == user.LogonId && o.BusinessModuleType == user.BusinessModuleType);
                    if (olduser != null) this.m_CacheManager.Remove(olduser.Token);
                }
                // Indexer assignment adds or replaces, so adding the same token again does not
                // throw.
                this.m_CacheManager[user.Token] = user;
            }
            finally
            {
                this.m_Locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removing a token that is not cached does nothing; this is also the path SetUserStatus
        /// uses on logout and Check uses on idle timeout.
        /// </summary>
        public void RemoveUser(string token)
        {
            this.m_Locker.EnterWriteLock();
            try
            {
                this.m_CacheManager.Remove(token);
            }
            finally
            {
                this.m_Locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// A status equal to UserStatus.Logout (-1) removes the session instead of storing it. Any
        /// other value is stored on a cached user and refreshes its LastUpdateTime; an unknown
        /// token is ignored.
        /// </summary>
        public void SetUserStatus(string token, int status)
        {
            if (status == (int)UserStatus.Logout)
            {
                this.RemoveUser(token);
                return;
            }

            this.m_Locker.EnterReadLock();
            try
            {
                if (this.m_CacheManager.ContainsKey(token))
                {
                    UserOnline user = this.m_CacheManager[token];
                    user.LastUpdateTime = DateTime.Now;
                    user.Status = status;
                }
            }
            finally
            {
                this.m_Locker.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns the stored status of a cached token and refreshes its LastUpdateTime. It returns
        /// -1, the same value as UserStatus.Logout, for an unknown token or on any exception, such
        /// as a null token.
        /// </summary>
        public int GetUserStatus(string token)
        {
            this.m_Locker.EnterReadLock();
            try
            {
                if (this.m_CacheManager.ContainsKey(token))
                {
                    UserOnline user = this.m_CacheManager[token];
                    user.LastUpdateTime = DateTime.Now;
                    return user.Status;
                }
                return -1;
            }
            catch (Exception ex)
            {
                return -1;
            }
            finally
            {
                this.m_Locker.ExitReadLock();
            }
        }
        
        /// <summary>
        /// Replaces the role list reference of a cached user and refreshes its LastUpdateTime;
        /// unknown tokens are ignored.
        /// </summary>
        public void UpdateRoles(string token, List<int> roles)
        {
            this.m_Locker.EnterReadLock();
            try
            {
                if (this.m_CacheManager.ContainsKey(token))
                {
                    UserOnline user = this.m_CacheManager[token];
                    user.LastUpdateTime = DateTime.Now;
                    user.Roles = roles;
                }
            }
            finally
            {
                this.m_Locker.ExitReadLock();
            }
        }

        /// <summary>
        /// Timer callback: it snapshots the cache under the read lock, then passes each entry idle
        /// too long to RemoveUser, which takes the write lock. Working on the copy avoids changing
        /// the dictionary while enumerating it and avoids upgrading the read lock.
        /// </summary>
        private void Check(object state)
        {
            try
            {
                Dictionary<string, UserOnline> tmpCacheManager = null;
                this.m_Locker.EnterReadLock();
                try
                {
                    tmpCacheManager = new Dictionary<string, UserOnline>(this.m_CacheManager);
                }
                finally
                {
                    this.m_Locker.ExitReadLock();
                }

                foreach (var entry in tmpCacheManager)
                {
                    // Example: a user last touched 6 minutes ago gives TotalMinutes 6 > 5 and is
                    // removed; one touched 4.9 minutes ago stays until a later check.
                    if ((DateTime.Now - entry.Value.LastUpdateTime).TotalMinutes > UserCacheManager.TIMEOUT_ACCOUNT)
                    {
                        this.RemoveUser(entry.Key);
                        // 记录log：XXX用户超时退出.
                        m_Log.Info(string.Format("{0}(time out) log out system", entry.Value.LogonId));
                    }
                }
            }
            catch (Exception ex)
            {
                m_Log.Error("UserCacheManager", ex);
            }
            finally
            {
                // Re-arms the one-shot timer in finally, so checking continues two minutes later
                // even after an exception.
                this.m_CheckTimer.Change(120000, -1);
            }
        }
    }
}
namespace GALBERIX.Monitoring.Utility.Security
{
    using System;

    public class ProcessRequestMothed
    {
        /// <summary>
        /// Returns false when the input contains, case-insensitively, any listed keyword as a whole
        /// word, or any semicolon; returns true for null or empty input. For example, 'select name'
        /// and 'a;b' give false, while 'selection' gives true because \b needs a word boundary
        /// after the keyword. 'net +user' matches net followed by one or more spaces and then user.
        /// </summary>
        public static bool ProcessSqlStr(string inputString)
        {
            string myQuery = "and|or|exec|execute|insert|select|delete|update|alter|create|drop|count|\\*|chr|char|asc|mid|substring|master|truncate|declare|xp_cmdshell|restore|backup|net +user|net +localgroup +administrators";
            try
            {
                if (inputString != null && inputString != string.Empty)
                {
                    string str = "\\b(" + myQuery + ")\\b";
                    System.Text.RegularExpressions.Regex Regex = new System.Text.RegularExpressions.Regex(str, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    if (Regex.IsMatch(inputString) || inputString.IndexOf(';') > -1)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Regex errors count as rejected input.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks every query-string value and then every form value of the current HTTP request,
        /// stopping each loop at the first rejected value. Returns true if any value fails
        /// ProcessSqlStr. Any exception, such as having no current HttpContext, is swallowed and
        /// the result found up to that point is returned.
        /// </summary>
        public static bool ProcessRequest()
        {
            bool attack = false;
            try
            {
                string getkey = "";
                if (System.Web.HttpContext.Current.Request.QueryString != null)
                {
                    for (int i = 0; i < System.Web.HttpContext.Current.Request.QueryString.Count; i++)
                    {
                        getkey = System.Web.HttpContext.Current.Request.QueryString.Keys[i];
                        if (!ProcessRequestMothed.ProcessSqlStr(System.Web.HttpContext.Current.Request.QueryString[getkey]))
                        {
                            attack = true;
                            break;
                        }
                    }
                }
                if (System.Web.HttpContext.Current.Request.Form != null)
                {
                    for (int i = 0; i < System.Web.HttpContext.Current.Request.Form.Count; i++)
                    {
                        getkey = System.Web.HttpContext.Current.Request.Form.Keys[i];
                        if (!ProcessRequestMothed.ProcessSqlStr(System.Web.HttpContext.Current.Request.Form[getkey]))
                        {
                            attack = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return attack;
        }

        /// <summary>
        /// Screens the JSON text of the whole object, so a key or value containing a listed word or
        /// a semicolon sets the result to true; a null object returns false.
        /// </summary>
        public static bool ProcessRequest(Newtonsoft.Json.Linq.JObject data)
        {
            bool attack = false;

            string requestData = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            try
            {
                if (data != null)
                {
                    if (!ProcessRequestMothed.ProcessSqlStr(requestData))
                    {
                        attack = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return attack;
        }

        /// <summary>
        /// Trims, then keeps only the first maxLength characters; null or empty input is returned
        /// unchanged. For example, '  abcdef ' with maxLength 3 gives 'abc'. A negative maxLength
        /// makes Substring throw.
        /// </summary>
        public string CheckStringLength(string inputString, int maxLength)
        {
            if (inputString != null && inputString != string.Empty)
            {
                inputString = inputString.Trim();
                if (inputString.Length > maxLength)
                {
                    inputString = inputString.Substring(0, maxLength);
                }
            }
            return inputString;
        }

        /// <summary>
        /// Wraps each whole-word keyword match in square brackets, keeping its original case ($0 is
        /// the whole match), so 'Select 1' becomes '[Select] 1'; MyDecodeOutputString reverses
        /// this. Semicolons are left as they are, and errors return an empty string.
        /// </summary>
        public string MyEncodeInputString(string inputString)
        {
            string myQuery = "and|or|exec|execute|insert|select|delete|update|alter|create|drop|count|\\*|chr|char|asc|mid|substring|master|truncate|declare|xp_cmdshell|restore|backup|net +user|net +localgroup +administrators";
            try
            {
                if (inputString != null && inputString != string.Empty)
                {
                    string str = "\\b(" + myQuery + ")\\b";
                    System.Text.RegularExpressions.Regex Regex = new System.Text.RegularExpressions.Regex(str, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    inputString = Regex.Replace(inputString, "[$0]");
                }
            }
            catch
            {
                return "";
            }
            return inputString;
        }


        /// <summary>
        /// Replaces each bracketed keyword with its text minus the first and last character, so
        /// '[Select] 1' becomes 'Select 1' again. String.Replace swaps every occurrence of the
        /// matched text, so a later duplicate match has nothing left to replace. Errors return an
        /// empty string.
        /// </summary>
        public string MyDecodeOutputString(string outputstring)
        {
            string myQuery = "and|or|exec|execute|insert|select|delete|update|alter|create|drop|count|\\*|chr|char|asc|mid|substring|master|truncate|declare|xp_cmdshell|restore|backup|net +user|net +localgroup +administrators";
            try
            {
                if (outputstring != null && outputstring != string.Empty)
                {
                    string str = "\\[(" + myQuery + ")\\]";
                    System.Text.RegularExpressions.Regex Regex = new System.Text.RegularExpressions.Regex(str, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    System.Text.RegularExpressions.MatchCollection Matches = Regex.Matches(outputstring);
                    for (int i = 0; i < Matches.Count; i++)
                    {
                        outputstring = outputstring.Replace(Matches[i].Value, Matches[i].Value.Substring(1, Matches[i].Value.Length - 2));
                    }
                }
            }
            catch
            {
                return "";
            }
            return outputstring;
        }
    }
}
