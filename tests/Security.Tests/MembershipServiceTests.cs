/*
 * Runs one membership contract against two web services: the site's MembershipService, whose keys
 * come from AuthenticateSession, and the library's WebServices MembershipService, whose keys come
 * from GenerateSession. The abstract contract holds the shared tests and relies on each subclass
 * for Key, which turns an account name into a key, and for Refused, the result an unknown key
 * gets. Tests make fresh accounts through site with Site.Password, so no two tests share a user.
 * Both concrete classes are in the xUnit collection "Site", so their tests don't run in parallel
 * with each other.
 */
using System;
using System.Xml;
using FENVOZO.Lib.SingleSignOnServer;
using FENVOZO.Lib.SingleSignOnServer.ServiceResponses;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// What both membership services offer, each behind its own keys.
    /// </summary>
    public abstract class MembershipServiceContract : ServiceContract
    {
        /// <summary>
        /// Both membership services are given the key name sSessionKey; each subclass supplies the
        /// path and the service type.
        /// </summary>
        protected MembershipServiceContract(Site site, string path, Type service)
            : base(site, path, service, "sSessionKey")
        {
        }

        /// <summary>
        /// The key is an administrator's because every call here acts on the new account, not on
        /// the key's own.
        /// </summary>
        [Fact]
        public void UsersAreCreatedFoundUpdatedAndDeleted()
        {
            string key = Key(site.NewAdministrator());
            string name = Site.NewName();
            // Arguments after the method name alternate between parameter name and value.
            CreateUserServiceResponse created = CallWithKey<CreateUserServiceResponse>(key, "CreateUser", "username", name, "password", Site.Password,
                "email", name + "@example.org", "passwordQuestion", "Pet?", "passwordAnswer", Site.Answer, "isApproved", true);
            Assert.Equal(ServiceResponseBase.eResult.Success, created.Result);
            // Result Success only says that the call ran; CreateStatus is the membership
            // provider's own verdict, so it is checked separately.
            Assert.Equal(System.Web.Security.MembershipCreateStatus.Success, created.Data.CreateStatus);
            Assert.Equal(name, created.Data.User.UserName);

            // Looks the new user up twice, once by name and once by its ProviderUserKey, and
            // expects the same account both times.
            MembershipUserProxy user = CallWithKey<MembershipUserServiceResponse>(key, "GetUser1", "username", name).Data;
            Assert.Equal(name + "@example.org", user.Email);
            Assert.Equal(name, CallWithKey<MembershipUserServiceResponse>(key, "GetUser3", "UserID", user.ProviderUserKey).Data.UserName);

            // The changed e-mail goes back through UpdateUser, and GetUserNameByEmail finding the
            // name by it proves that the change was stored.
            user.Email = name + "@example.net";
            Assert.Equal(ServiceResponseBase.eResult.Success, CallWithKey<ServiceResponse>(key, "UpdateUser", "user", user).Result);
            Assert.Equal(name, CallWithKey<ServiceResponse>(key, "GetUserNameByEmail", "email", name + "@example.net").Data);

            Assert.Equal(true, CallWithKey<ServiceResponse>(key, "DeleteUser", "username", name, "deleteAllRelatedData", true).Data);
            // The right password now gives false, because the account is gone.
            Assert.Equal(false, CallWithKey<ServiceResponse>(key, "ValidateUser", "username", name, "password", Site.Password).Data);
        }

        /// <summary>
        /// The key is made before the password changes and is still accepted after them.
        /// GetPassword can return the text because the site stores passwords in Clear format and
        /// allows retrieval (see SettingsAreTheSites).
        /// </summary>
        [Fact]
        public void PasswordsAreChangedRetrievedAndReset()
        {
            string name = site.NewAdministrator();
            string key = Key(name);
            // "Changed#123" is 11 characters with one '#', so it meets the site's minimum of 7
            // characters and 1 non-alphanumeric.
            Assert.Equal(true, CallWithKey<ServiceResponse>(key, "ChangePassword", "username", name, "oldPassword", Site.Password, "newPassword", "Changed#123").Data);
            Assert.Equal(true, CallWithKey<ServiceResponse>(key, "ValidateUser", "username", name, "password", "Changed#123").Data);
            Assert.Equal("Changed#123", CallWithKey<ServiceResponse>(key, "GetPassword", "username", name, "answer", Site.Answer).Data);

            Assert.Equal(true, CallWithKey<ServiceResponse>(key, "ChangePasswordQuestionAndAnswer", "username", name, "password", "Changed#123",
                "newPasswordQuestion", "Town?", "newPasswordAnswer", "Lyon").Data);
            // The reset needs the new answer "Lyon", set just before.
            string reset = (string)CallWithKey<ServiceResponse>(key, "ResetPassword", "username", name, "answer", "Lyon").Data;
            Assert.Equal(true, CallWithKey<ServiceResponse>(key, "ValidateUser", "username", name, "password", reset).Data);
            // Site.Answer is no longer the answer after the change above, so GetPassword with it
            // gives Error.
            Assert.Equal(ServiceResponseBase.eResult.Error, CallWithKey<ServiceResponse>(key, "GetPassword", "username", name, "answer", Site.Answer).Result);
            Assert.Equal(true, CallWithKey<ServiceResponse>(key, "UnlockUser", "userName", name).Data);
        }

        /// <summary>
        /// The account made by SignUp, name plus "b", makes the pattern name plus "%" match exactly
        /// two accounts: the administrator and that one. The test expects the e-mail search to
        /// match the same two.
        /// </summary>
        [Fact]
        public void UsersAreLookedUpByNameAndEmail()
        {
            string name = site.NewAdministrator();
            string key = Key(name);
            // The reply text of SignUp is checked to make sure that the second account exists
            // before the searches.
            Assert.Contains("Your account has been successfully created.", site.SignUp(name + "b"));
            foreach (string[] by in new[] { new[] { "Name", "usernameToMatch" }, new[] { "Email", "emailToMatch" } })
            {
                // Both accounts match: a page of one still counts both.
                UserCollectionResult page = CallWithKey<UserCollectionServiceResponse>(key, "FindUsersBy" + by[0] + "1", by[1], name + "%", "pageIndex", 0, "pageSize", 1).Data;
                Assert.Equal(2, page.TotalRecords);
                Assert.StartsWith(name, Assert.Single(page.MatchingUsers).UserName);
                // The method ending in 2 takes no page, so it returns both matches at once.
                UserCollectionResult all = CallWithKey<UserCollectionServiceResponse>(key, "FindUsersBy" + by[0] + "2", by[1], name + "%").Data;
                Assert.Equal(2, all.TotalRecords);
                Assert.Equal(2, all.MatchingUsers.Length);

                // A fresh name matches nobody, and the reply is still Success, with a count of 0
                // and an empty, not null, list.
                UserCollectionServiceResponse none = CallWithKey<UserCollectionServiceResponse>(key, "FindUsersBy" + by[0] + "2", by[1], Site.NewName());
                Assert.Equal(ServiceResponseBase.eResult.Success, none.Result);
                Assert.Equal(0, none.Data.TotalRecords);
                Assert.Empty(none.Data.MatchingUsers);
            }
            // With pageSize 1 only one user comes back, yet TotalRecords counts all users, so it
            // must equal the unpaged count below.
            UserCollectionResult first = CallWithKey<UserCollectionServiceResponse>(key, "GetAllUsers1", "pageIndex", 0, "pageSize", 1).Data;
            Assert.Single(first.MatchingUsers);
            UserCollectionResult everyone = CallWithKey<UserCollectionServiceResponse>(key, "GetAllUsers2").Data;
            Assert.Contains(everyone.MatchingUsers, user => user.UserName == name);
            Assert.Equal(everyone.MatchingUsers.Length, everyone.TotalRecords);
            Assert.Equal(everyone.TotalRecords, first.TotalRecords);
        }

        /// <summary>
        /// The expected values are the site's membership settings. The application name is shared
        /// by later tests, which expect "/", so the finally block sets it back even when an
        /// assertion fails.
        /// </summary>
        [Fact]
        public void SettingsAreTheSites()
        {
            string key = Key(site.NewAdministrator());
            Assert.Equal("/", CallWithKey<ServiceResponse>(key, "GetApplicationName").Data);
            Assert.Equal(true, CallWithKey<ServiceResponse>(key, "GetEnablePasswordRetrieval").Data);
            Assert.Equal(true, CallWithKey<ServiceResponse>(key, "GetEnablePasswordReset").Data);
            Assert.Equal(true, CallWithKey<ServiceResponse>(key, "GetRequiresQuestionAndAnswer").Data);
            Assert.Equal(false, CallWithKey<ServiceResponse>(key, "GetRequiresUniqueEmail").Data);
            Assert.Equal(5, CallWithKey<ServiceResponse>(key, "GetMaxInvalidPasswordAttempts").Data);
            Assert.Equal(1, CallWithKey<ServiceResponse>(key, "GetMinRequiredNonAlphanumericCharacters").Data);
            Assert.Equal(7, CallWithKey<ServiceResponse>(key, "GetMinRequiredPasswordLength").Data);
            Assert.Equal(10, CallWithKey<ServiceResponse>(key, "GetPasswordAttemptWindow").Data);
            // The reply carries the format's number, so the enum is cast to int for the
            // comparison.
            Assert.Equal((int)System.Web.Security.MembershipPasswordFormat.Clear, CallWithKey<ServiceResponse>(key, "PasswordFormat").Data);
            // No strength expression is configured, and the service gives an empty string for it,
            // not null.
            Assert.Equal("", CallWithKey<ServiceResponse>(key, "GetPasswordStrengthRegularExpression").Data);
            try
            {
                Assert.Equal(ServiceResponseBase.eResult.Success, CallWithKey<ServiceResponse>(key, "SetApplicationName", "name", "/other").Result);
                Assert.Equal("/other", CallWithKey<ServiceResponse>(key, "GetApplicationName").Data);
            }
            finally
            {
                CallWithKey<ServiceResponse>(key, "SetApplicationName", "name", "/");
            }
        }

        [Fact]
        public void UnknownKeyIsRefused()
        {
            // "unknown" is no stored key; each service refuses it with its own result, given by
            // Refused.
            Assert.Equal(Refused, CallWithKey<MembershipUserServiceResponse>("unknown", "GetUser1", "username", "nobody").Result);
        }
    }

    /// <summary>
    /// The site's membership service, behind session keys that it hands out itself.
    /// </summary>
    [Collection("Site")]
    public class MembershipServiceTests : MembershipServiceContract
    {
        public MembershipServiceTests(Site site)
            : base(site, "MembershipService.asmx", typeof(MembershipService))
        {
        }

        /// <summary>
        /// The site's service refuses an unknown or expired key with InvalidSession.
        /// </summary>
        protected override ServiceResponseBase.eResult Refused
        {
            get { return ServiceResponseBase.eResult.InvalidSession; }
        }

        /// <summary>
        /// Logs in with the account's password. The assertion stops the test here if the login
        /// fails, rather than at a later call made with a bad key.
        /// </summary>
        protected override string Key(string name)
        {
            ServiceResponse session = Call<ServiceResponse>("AuthenticateSession", "username", name, "password", Site.Password);
            Assert.Equal(ServiceResponseBase.eResult.Success, session.Result);
            return (string)session.Data;
        }

        [Fact]
        public void SessionKeyIsAcceptedUntilItIsExpired()
        {
            // A plain account's key is enough here, since GetApplicationName is only read.
            string key = Key(site.NewAccount());
            Assert.Equal(ServiceResponseBase.eResult.Success, CallWithKey<ServiceResponse>(key, "GetApplicationName").Result);
            Assert.Equal(ServiceResponseBase.eResult.Success, CallWithKey<ServiceResponse>(key, "ExpireSession").Result);
            Assert.Equal(ServiceResponseBase.eResult.InvalidSession, CallWithKey<ServiceResponse>(key, "GetApplicationName").Result);
            // Expiring works once: a second ExpireSession with the same key is refused like any
            // other call.
            Assert.Equal(ServiceResponseBase.eResult.InvalidSession, CallWithKey<ServiceResponse>(key, "ExpireSession").Result);
        }

        /// <summary>
        /// A plain account's session acts on its own account; another's, the list of users and the
        /// application name are an administrator's.
        /// </summary>
        [Fact]
        public void PlainUserActsOnItsOwnAccountOnly()
        {
            // Reading another account with GetUser1 is allowed, but changing it is not. The last
            // two checks show that the refused calls changed nothing and that the update of the
            // key's own account was stored.
            string name = site.NewAccount();
            string other = site.NewAccount();
            string key = Key(name);
            MembershipUserProxy own = CallWithKey<MembershipUserServiceResponse>(key, "GetUser1", "username", name).Data;
            own.Comment = "own";
            Assert.Equal(ServiceResponseBase.eResult.Success, CallWithKey<ServiceResponse>(key, "UpdateUser", "user", own).Result);

            MembershipUserProxy user = CallWithKey<MembershipUserServiceResponse>(key, "GetUser1", "username", other).Data;
            user.Email = name + "@example.net";
            Assert.Equal(ServiceResponseBase.eResult.InvalidSession, CallWithKey<ServiceResponse>(key, "UpdateUser", "user", user).Result);
            Assert.Equal(ServiceResponseBase.eResult.InvalidSession, CallWithKey<ServiceResponse>(key, "DeleteUser", "username", other, "deleteAllRelatedData", true).Result);
            Assert.Equal(ServiceResponseBase.eResult.InvalidSession, CallWithKey<ServiceResponse>(key, "UnlockUser", "userName", other).Result);
            Assert.Equal(ServiceResponseBase.eResult.InvalidSession, CallWithKey<UserCollectionServiceResponse>(key, "GetAllUsers2").Result);
            Assert.Equal(ServiceResponseBase.eResult.InvalidSession, CallWithKey<ServiceResponse>(key, "SetApplicationName", "name", "/other").Result);
            Assert.Equal(other + "@example.org", CallWithKey<MembershipUserServiceResponse>(key, "GetUser1", "username", other).Data.Email);
            Assert.Equal("own", CallWithKey<MembershipUserServiceResponse>(key, "GetUser1", "username", name).Data.Comment);
        }

        [Fact]
        public void WrongPasswordFailsAuthentication()
        {
            ServiceResponse session = Call<ServiceResponse>("AuthenticateSession", "username", site.NewAccount(), "password", "wrong#123");
            // The site's membership service reports a wrong password as AuthenticationFailed, with
            // no key in Data.
            Assert.Equal(ServiceResponseBase.eResult.AuthenticationFailed, session.Result);
            Assert.Null(session.Data);
        }
    }

    /// <summary>
    /// The library's membership service, behind service keys that it hands out itself.
    /// </summary>
    [Collection("Site")]
    public class LibraryMembershipServiceTests : MembershipServiceContract
    {
        /// <summary>
        /// A constant, so that the static GenerateSession can reach the service without a test
        /// instance.
        /// </summary>
        private const string Path = "WebServices/MembershipService.asmx";

        public LibraryMembershipServiceTests(Site site)
            : base(site, Path, typeof(FENVOZO.Lib.SingleSignOnServer.WebServices.MembershipService))
        {
        }

        protected override ServiceResponseBase.eResult Refused
        {
            // The library's service refuses an unknown or expired key with InvalidRegistration.
            get { return ServiceResponseBase.eResult.InvalidRegistration; }
        }

        protected override string Key(string name)
        {
            return GenerateSession(site, name);
        }

        /// <summary>
        /// Static and given the Site so that LibraryRoleServiceTests gets its keys here too: the
        /// library's role service accepts keys from the library's membership service.
        /// </summary>
        public static string GenerateSession(Site site, string name)
        {
            ServiceResponse session = site.Call<ServiceResponse>(Path, typeof(FENVOZO.Lib.SingleSignOnServer.WebServices.MembershipService), "GenerateSession", "username", name, "password", Site.Password);
            Assert.Equal(ServiceResponseBase.eResult.Success, session.Result);
            return (string)session.Data;
        }

        [Fact]
        public void ServiceKeyIsAcceptedUntilItIsExpired()
        {
            string key = Key(site.NewAdministrator());
            Assert.Equal(ServiceResponseBase.eResult.Success, CallWithKey<ServiceResponse>(key, "GetApplicationName").Result);
            // The library's ExpireSession takes the key as sServiceKey, so it is called directly
            // rather than through CallWithKey, and the test expects no response object from it.
            Assert.Null(Call<ServiceResponse>("ExpireSession", "sServiceKey", key));
            Assert.Equal(ServiceResponseBase.eResult.InvalidRegistration, CallWithKey<ServiceResponse>(key, "GetApplicationName").Result);
        }

        /// <summary>
        /// A key that XML can't carry either breaks the reply or reaches the client with its
        /// characters replaced (U+FFFD).
        /// </summary>
        [Fact]
        public void ServiceKeysReachTheClientIntact()
        {
            string name = site.NewAdministrator();
            // Keys are random, so ten are generated to try many characters. VerifyXmlChars throws
            // on any character that XML can't carry, which fails the test.
            for (int i = 0; i < 10; i++)
            {
                string key = Key(name);
                XmlConvert.VerifyXmlChars(key);
                Assert.DoesNotContain('\uFFFD', key);
            }
        }

        /// <summary>
        /// A service key acts on every account and role, so only an administrator gets one.
        /// </summary>
        [Fact]
        public void WrongPasswordOrPlainAccountIsAnInvalidRegistration()
        {
            string name = site.NewAccount();
            // A wrong password and a plain account's right password both give InvalidRegistration
            // with null Data, so the reply doesn't tell which of the two failed.
            foreach (string password in new[] { "wrong#123", Site.Password })
            {
                ServiceResponse session = Call<ServiceResponse>("GenerateSession", "username", name, "password", password);
                Assert.Equal(ServiceResponseBase.eResult.InvalidRegistration, session.Result);
                Assert.Null(session.Data);
            }
        }
    }
}
