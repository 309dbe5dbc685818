/*
 * Tests the security utilities: data validators that grant access by role or user name and filter
 * items by user, and GUID tokens that put a principal on the current thread. They also cover the
 * online-user cache and the request filter, which looks for SQL words in strings, in JSON and in
 * posted web requests. Several tests change Thread.CurrentPrincipal, and Dispose, which xUnit
 * calls after each test, restores the value captured when the test instance was built. A form post
 * is faked with FormRequest and processed in a separate AppDomain, and the result comes back
 * through the domain's data slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using GALBERIX.Monitoring.Utility.Security;
using Microsoft.Practices.EnterpriseLibrary.Security;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALBERIX.Monitoring.Utility.Tests
{
    /// <summary>
    /// A validator as a caller writes one: bob may see reports, the admin role anything, and a user
    /// sees the items that start with his name.
    /// </summary>
    public class ReportValidator : BaseDataValidator<string>
    {
        /// <summary>
        /// Names users only for the "report" privilege and returns null for any other. A privilege
        /// such as "config" can then be granted through the roles alone.
        /// </summary>
        protected override IEnumerable<string> GetUsers(string privilege)
        {
            return privilege == "report" ? new[] { "Bob" } : null;
        }

        protected override IEnumerable<string> GetRoles(string privilege)
        {
            return new[] { "admin" };
        }

        /// <summary>
        /// StartsWith is case-sensitive, so for "bob" it keeps "bob-1" and "bob-2" and drops
        /// "amy-1".
        /// </summary>
        protected override IEnumerable<string> Filtrate(string userName, IEnumerable<string> source)
        {
            return source.Where(s => s.StartsWith(userName));
        }
    }

    /// <summary>
    /// A POSTed form request, as a web host would hand it to HttpContext.
    /// </summary>
    public class FormRequest : SimpleWorkerRequest
    {
        /// <summary>
        /// The UTF-8 bytes of the form text, served both as the preloaded body and as the
        /// Content-Length value.
        /// </summary>
        private readonly byte[] m_Body;

        /// <summary>
        /// Maps the request to page.aspx under the virtual root "/" in the application's base
        /// directory, with the given query string and the output discarded.
        /// </summary>
        public FormRequest(string query, string form)
            : base("/", AppDomain.CurrentDomain.BaseDirectory, "page.aspx", query, TextWriter.Null)
        {
            m_Body = Encoding.UTF8.GetBytes(form);
        }

        public override string GetHttpVerbName()
        {
            return "POST";
        }

        /// <summary>
        /// Supplies the content type and length that System.Web needs to parse the body as form
        /// fields; any other header falls back to the base request.
        /// </summary>
        public override string GetKnownRequestHeader(int index)
        {
            if (index == HeaderContentType)
            {
                return "application/x-www-form-urlencoded";
            }
            return index == HeaderContentLength ? m_Body.Length.ToString() : base.GetKnownRequestHeader(index);
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return m_Body;
        }

        /// <summary>
        /// Reporting the whole body as preloaded makes the form come from GetPreloadedEntityBody
        /// alone.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded()
        {
            return true;
        }
    }

    public class SecurityTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this holds the principal from before that
        /// test, and Dispose undoes its SignIn calls.
        /// </summary>
        private readonly IPrincipal m_Original = Thread.CurrentPrincipal;

        public void Dispose()
        {
            Thread.CurrentPrincipal = m_Original;
        }

        /// <summary>
        /// Runs ProcessRequest for a POSTed request in an application domain of its own: under Mono,
        /// System.Web takes over the process's configuration once an HttpContext exists.
        /// </summary>
        private static bool RequestIsFlagged(string query, string form)
        {
            // The new domain reuses this domain's setup, so it loads the same assemblies and
            // configuration file.
            AppDomain domain = AppDomain.CreateDomain("web", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("query", query);
                domain.SetData("form", form);
                // DoCallBack runs a static method in the other domain, so the inputs and the
                // result cross as domain data rather than as parameters.
                domain.DoCallBack(ProcessRequestInDomain);
                return (bool)domain.GetData("attack");
            }
            finally
            {
                // Unloading discards the HttpContext and System.Web state created inside the
                // domain, even when the callback throws.
                AppDomain.Unload(domain);
            }
        }

        private static void ProcessRequestInDomain()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            // Setting HttpContext.Current lets ProcessRequest read the fake POST's query string
            // and form.
            HttpContext.Current = new HttpContext(new FormRequest((string)domain.GetData("query"), (string)domain.GetData("form")));
            domain.SetData("attack", ProcessRequestMothed.ProcessRequest());
        }

        private static void SignIn(string name, params string[] roles)
        {
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(name), roles);
        }

        [Fact]
        public void ValidatorsGrantByRoleOrUserAndFilterByUser()
        {
            ReportValidator validator = new ReportValidator();
            // bob has no admin role, yet "report" is expected to be granted through the listed
            // user "Bob", so the user match is expected to ignore case. "config" lists no users,
            // so it throws.
            SignIn("bob", "operator");
            validator.Evaluate("report");
            Assert.Throws<UnauthorizedAccessException>(() => validator.Evaluate("config"));
            // The one-argument Filtrate is expected to pass the signed-in name to the override,
            // and to keep bob's items in their original order.
            Assert.Equal(new[] { "bob-1", "bob-2" }, validator.Filtrate(new[] { "bob-1", "amy-1", "bob-2" }));

            SignIn("amy", "admin");
            validator.Evaluate("config");

            // With no principal on the thread, Evaluate is expected to throw ArgumentNullException
            // rather than UnauthorizedAccessException.
            Thread.CurrentPrincipal = null;
            Assert.Throws<ArgumentNullException>(() => validator.Evaluate("report"));
        }

        [Fact]
        public void TokensAttachTheirPrincipalUntilExpired()
        {
            // ObtainToken issues a token for a name and its roles; AttachToken then builds
            // Thread.CurrentPrincipal from that token.
            IToken token = GuidTokenManager.Instance.ObtainToken("bob", new[] { "operator" });
            GuidTokenManager.Instance.AttachToken(token);
            Assert.Equal("bob", Thread.CurrentPrincipal.Identity.Name);
            Assert.True(Thread.CurrentPrincipal.IsInRole("operator"));

            GuidTokenManager.Instance.ExpireToken(token);
            Assert.Throws<UnauthenticatedExeception>(() => GuidTokenManager.Instance.AttachToken(token));

            IToken reused = GuidTokenManager.Instance.ObtainToken("amy", new string[0]);
            GuidTokenManager.Instance.ExpireToken(reused);
            // SaveToken on an expired token is expected to make it usable again under the new
            // name, so attaching it yields carl rather than amy.
            GuidTokenManager.Instance.SaveToken(reused, "carl", new string[0]);
            GuidTokenManager.Instance.AttachToken(reused);
            Assert.Equal("carl", Thread.CurrentPrincipal.Identity.Name);
        }

        [Fact]
        public void OnlineUsersAreAddedReplacedAndRemoved()
        {
            UserCacheManager users = UserCacheManager.Instance;
            // The cache is a shared singleton that other tests also fill, so counts are taken
            // relative to this starting value.
            int before = users.GetOnlineUserCount();
            users.AddUser(new UserOnline { Token = "u-first", LogonId = "erin", BusinessModuleType = 1 });
            users.AddUser(new UserOnline { Token = "u-other", LogonId = "erin", BusinessModuleType = 2 });
            // A second module-1 entry for erin is expected to replace u-first, while module 2
            // keeps its own entry, for two entries net.
            users.AddUser(new UserOnline { Token = "u-again", LogonId = "erin", BusinessModuleType = 1 });

            Assert.False(users.ContainsUser("u-first"));
            Assert.Equal("erin", users.GetUser("u-again").LogonId);
            // An unknown token is expected to give a user object with UserId -1 rather than null.
            Assert.Equal(-1, users.GetUser("u-first").UserId);
            Assert.Equal(before + 2, users.GetOnlineUserCount());

            users.SetUserStatus("u-again", (int)UserStatus.Lock);
            Assert.Equal((int)UserStatus.Lock, users.GetUserStatus("u-again"));
            users.UpdateRoles("u-again", new List<int> { 4 });
            // CurrentUser is expected to find its entry by the principal's name, which here is the
            // token, so the roles set by UpdateRoles come back.
            SignIn("u-again");
            Assert.Equal(new List<int> { 4 }, users.CurrentUser.Roles);

            // Setting Logout is expected to remove the entry, so its status reads -1. With u-other
            // removed as well, the count returns to its starting value.
            users.SetUserStatus("u-again", (int)UserStatus.Logout);
            users.RemoveUser("u-other");
            Assert.Equal(-1, users.GetUserStatus("u-again"));
            Assert.Equal(before, users.GetOnlineUserCount());
        }

        [Fact]
        public void RequestFilterFlagsSqlWords()
        {
            // ProcessSqlStr returns true for text it accepts and false when it finds a SQL
            // pattern. ProcessRequest works the other way round and returns true when it flags a
            // request.
            Assert.True(ProcessRequestMothed.ProcessSqlStr("room 12 alarms"));
            Assert.False(ProcessRequestMothed.ProcessSqlStr("1 OR 1=1"));
            Assert.False(ProcessRequestMothed.ProcessSqlStr("a;b"));
            Assert.True(ProcessRequestMothed.ProcessRequest(JObject.Parse("{\"name\":\"x'; drop table users\"}")));
            Assert.False(ProcessRequestMothed.ProcessRequest(JObject.Parse("{\"name\":\"station\"}")));

            // The query and form are URL-encoded, so the filter is expected to check the decoded
            // values; "%20union%20select" and "%3Bdelete" are both flagged.
            Assert.False(RequestIsFlagged("id=5", "name=station"));
            Assert.True(RequestIsFlagged("id=5%20union%20select%201", "name=station"));
            Assert.True(RequestIsFlagged("id=5", "name=x%3Bdelete"));
        }

        [Fact]
        public void RequestFilterEncodesDecodesAndCuts()
        {
            ProcessRequestMothed filter = new ProcessRequestMothed();
            string encoded = filter.MyEncodeInputString("select name");
            // Encoding puts brackets around each matched keyword, and decoding strips them to
            // restore the input.
            Assert.Equal("[select] name", encoded);
            Assert.Equal("select name", filter.MyDecodeOutputString(encoded));
            Assert.Equal("[restore] [or] [backup]", filter.MyEncodeInputString("restore or backup"));
            // Round trips over several keywords and a "*" check that decoding restores each one
            // exactly.
            foreach (string input in new[] { "restore or backup", "price*qty", "red or blue or green" })
            {
                Assert.Equal(input, filter.MyDecodeOutputString(filter.MyEncodeInputString(input)));
            }
            // "  abcdef " is trimmed to "abcdef" and then cut to 3 characters, giving "abc".
            Assert.Equal("abc", filter.CheckStringLength("  abcdef ", 3));
        }
    }
}
