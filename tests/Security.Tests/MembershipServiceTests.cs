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
    public abstract class MembershipServiceContract
    {
        protected readonly Site site;
        private readonly string path;
        private readonly string ns;

        protected MembershipServiceContract(Site site, string path, string ns)
        {
            this.site = site;
            this.path = path;
            this.ns = ns;
        }

        protected abstract string Key(string name);
        protected abstract ServiceResponseBase.eResult Refused { get; }

        protected T Call<T>(string method, params object[] arguments)
        {
            return site.Call<T>(path, ns, method, arguments);
        }

        private T Call<T>(string key, string method, params object[] arguments)
        {
            object[] all = new object[arguments.Length + 2];
            all[0] = "sSessionKey";
            all[1] = key;
            arguments.CopyTo(all, 2);
            return Call<T>(method, all);
        }

        [Fact]
        public void UsersAreCreatedFoundUpdatedAndDeleted()
        {
            string key = Key(site.NewAccount());
            string name = Site.NewName();
            CreateUserServiceResponse created = Call<CreateUserServiceResponse>(key, "CreateUser", "username", name, "password", Site.Password,
                "email", name + "@example.org", "passwordQuestion", "Pet?", "passwordAnswer", Site.Answer, "isApproved", true);
            Assert.Equal(ServiceResponseBase.eResult.Success, created.Result);
            Assert.Equal(System.Web.Security.MembershipCreateStatus.Success, created.Data.CreateStatus);
            Assert.Equal(name, created.Data.User.UserName);

            MembershipUserProxy user = Call<MembershipUserServiceResponse>(key, "GetUser1", "username", name).Data;
            Assert.Equal(name + "@example.org", user.Email);
            Assert.Equal(name, Call<MembershipUserServiceResponse>(key, "GetUser3", "UserID", user.ProviderUserKey).Data.UserName);

            user.Email = name + "@example.net";
            Assert.Equal(ServiceResponseBase.eResult.Success, Call<ServiceResponse>(key, "UpdateUser", "user", user).Result);
            Assert.Equal(name, Call<ServiceResponse>(key, "GetUserNameByEmail", "email", name + "@example.net").Data);

            Assert.Equal(true, Call<ServiceResponse>(key, "DeleteUser", "username", name, "deleteAllRelatedData", true).Data);
            Assert.Equal(false, Call<ServiceResponse>(key, "ValidateUser", "username", name, "password", Site.Password).Data);
        }

        [Fact]
        public void PasswordsAreChangedRetrievedAndReset()
        {
            string name = site.NewAccount();
            string key = Key(name);
            Assert.Equal(true, Call<ServiceResponse>(key, "ChangePassword", "username", name, "oldPassword", Site.Password, "newPassword", "Changed#123").Data);
            Assert.Equal(true, Call<ServiceResponse>(key, "ValidateUser", "username", name, "password", "Changed#123").Data);
            Assert.Equal("Changed#123", Call<ServiceResponse>(key, "GetPassword", "username", name, "answer", Site.Answer).Data);

            Assert.Equal(true, Call<ServiceResponse>(key, "ChangePasswordQuestionAndAnswer", "username", name, "password", "Changed#123",
                "newPasswordQuestion", "Town?", "newPasswordAnswer", "Lyon").Data);
            string reset = (string)Call<ServiceResponse>(key, "ResetPassword", "username", name, "answer", "Lyon").Data;
            Assert.Equal(true, Call<ServiceResponse>(key, "ValidateUser", "username", name, "password", reset).Data);
            Assert.Equal(ServiceResponseBase.eResult.Error, Call<ServiceResponse>(key, "GetPassword", "username", name, "answer", Site.Answer).Result);
            Assert.Equal(true, Call<ServiceResponse>(key, "UnlockUser", "userName", name).Data);
        }

        [Fact]
        public void UsersAreLookedUpByNameAndEmail()
        {
            string name = site.NewAccount();
            string key = Key(name);
            foreach (UserCollectionServiceResponse found in new[] {
                Call<UserCollectionServiceResponse>(key, "FindUsersByName1", "usernameToMatch", name, "pageIndex", 0, "pageSize", 10),
                Call<UserCollectionServiceResponse>(key, "FindUsersByName2", "usernameToMatch", name),
                Call<UserCollectionServiceResponse>(key, "FindUsersByEmail1", "emailToMatch", name + "@example.org", "pageIndex", 0, "pageSize", 10),
                Call<UserCollectionServiceResponse>(key, "FindUsersByEmail2", "emailToMatch", name + "@example.org") })
            {
                Assert.Equal(1, found.Data.TotalRecords);
                Assert.Equal(name, found.Data.MatchingUsers[0].UserName);
            }
            UserCollectionResult page = Call<UserCollectionServiceResponse>(key, "GetAllUsers1", "pageIndex", 0, "pageSize", 1).Data;
            Assert.Single(page.MatchingUsers);
            Assert.Contains(Call<UserCollectionServiceResponse>(key, "GetAllUsers2").Data.MatchingUsers, user => user.UserName == name);
        }

        [Fact]
        public void SettingsAreTheSites()
        {
            string key = Key(site.NewAccount());
            Assert.Equal("/", Call<ServiceResponse>(key, "GetApplicationName").Data);
            Assert.Equal(true, Call<ServiceResponse>(key, "GetEnablePasswordRetrieval").Data);
            Assert.Equal(true, Call<ServiceResponse>(key, "GetEnablePasswordReset").Data);
            Assert.Equal(true, Call<ServiceResponse>(key, "GetRequiresQuestionAndAnswer").Data);
            Assert.Equal(false, Call<ServiceResponse>(key, "GetRequiresUniqueEmail").Data);
            Assert.Equal(5, Call<ServiceResponse>(key, "GetMaxInvalidPasswordAttempts").Data);
            Assert.Equal(1, Call<ServiceResponse>(key, "GetMinRequiredNonAlphanumericCharacters").Data);
            Assert.Equal(7, Call<ServiceResponse>(key, "GetMinRequiredPasswordLength").Data);
            Assert.Equal(10, Call<ServiceResponse>(key, "GetPasswordAttemptWindow").Data);
            Assert.Equal((int)System.Web.Security.MembershipPasswordFormat.Clear, Call<ServiceResponse>(key, "PasswordFormat").Data);
            Assert.Equal("", Call<ServiceResponse>(key, "GetPasswordStrengthRegularExpression").Data);
            try
            {
                Assert.Equal(ServiceResponseBase.eResult.Success, Call<ServiceResponse>(key, "SetApplicationName", "name", "/other").Result);
                Assert.Equal("/other", Call<ServiceResponse>(key, "GetApplicationName").Data);
            }
            finally
            {
                Call<ServiceResponse>(key, "SetApplicationName", "name", "/");
            }
        }

        [Fact]
        public void UnknownKeyIsRefused()
        {
            Assert.Equal(Refused, Call<MembershipUserServiceResponse>("unknown", "GetUser1", "username", "nobody").Result);
        }
    }

    /// <summary>
    /// The site's membership service, behind session keys that it hands out itself.
    /// </summary>
    [Collection("Site")]
    public class MembershipServiceTests : MembershipServiceContract
    {
        public MembershipServiceTests(Site site)
            : base(site, "MembershipService.asmx", "http://www.services.example/Services/")
        {
        }

        protected override ServiceResponseBase.eResult Refused
        {
            get { return ServiceResponseBase.eResult.InvalidSession; }
        }

        protected override string Key(string name)
        {
            ServiceResponse session = Call<ServiceResponse>("AuthenticateSession", "username", name, "password", Site.Password);
            Assert.Equal(ServiceResponseBase.eResult.Success, session.Result);
            return (string)session.Data;
        }

        [Fact]
        public void SessionKeyIsAcceptedUntilItIsExpired()
        {
            string key = Key(site.NewAccount());
            Assert.Equal(ServiceResponseBase.eResult.Success, Call<ServiceResponse>("GetApplicationName", "sSessionKey", key).Result);
            Assert.Equal(ServiceResponseBase.eResult.Success, Call<ServiceResponse>("ExpireSession", "sSessionKey", key).Result);
            Assert.Equal(ServiceResponseBase.eResult.InvalidSession, Call<ServiceResponse>("GetApplicationName", "sSessionKey", key).Result);
            Assert.Equal(ServiceResponseBase.eResult.InvalidSession, Call<ServiceResponse>("ExpireSession", "sSessionKey", key).Result);
        }

        [Fact]
        public void WrongPasswordFailsAuthentication()
        {
            ServiceResponse session = Call<ServiceResponse>("AuthenticateSession", "username", site.NewAccount(), "password", "wrong#123");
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
        private const string Path = "WebServices/MembershipService.asmx";
        private const string Namespace = "http://services.example/Services/";

        public LibraryMembershipServiceTests(Site site)
            : base(site, Path, Namespace)
        {
        }

        protected override ServiceResponseBase.eResult Refused
        {
            get { return ServiceResponseBase.eResult.InvalidRegistration; }
        }

        protected override string Key(string name)
        {
            return GenerateSession(site, name);
        }

        public static string GenerateSession(Site site, string name)
        {
            ServiceResponse session = site.Call<ServiceResponse>(Path, Namespace, "GenerateSession", "username", name, "password", Site.Password);
            Assert.Equal(ServiceResponseBase.eResult.Success, session.Result);
            return (string)session.Data;
        }

        [Fact]
        public void ServiceKeyIsAcceptedUntilItIsExpired()
        {
            string key = Key(site.NewAccount());
            Assert.Equal(ServiceResponseBase.eResult.Success, Call<ServiceResponse>("GetApplicationName", "sSessionKey", key).Result);
            Assert.Null(Call<ServiceResponse>("ExpireSession", "sServiceKey", key));
            Assert.Equal(ServiceResponseBase.eResult.InvalidRegistration, Call<ServiceResponse>("GetApplicationName", "sSessionKey", key).Result);
        }

        /// <summary>
        /// A key that XML can't carry either breaks the reply or reaches the client with its
        /// characters replaced (U+FFFD).
        /// </summary>
        [Fact]
        public void ServiceKeysReachTheClientIntact()
        {
            string name = site.NewAccount();
            for (int i = 0; i < 10; i++)
            {
                string key = Key(name);
                XmlConvert.VerifyXmlChars(key);
                Assert.DoesNotContain('\uFFFD', key);
            }
        }

        [Fact]
        public void WrongPasswordIsAnInvalidRegistration()
        {
            ServiceResponse session = Call<ServiceResponse>("GenerateSession", "username", site.NewAccount(), "password", "wrong#123");
            Assert.Equal(ServiceResponseBase.eResult.InvalidRegistration, session.Result);
            Assert.Null(session.Data);
        }
    }
}
