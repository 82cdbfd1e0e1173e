/*
 * Runs one role contract against the site's RoleService, keyed by sSessionKey from its own
 * AuthenticateSession, and the library's WebServices RoleService, keyed by sServiceKey from the
 * library's MembershipService through GenerateSession. Subclasses supply Key, Refused for an
 * unknown key and Failed for a call the provider turns down, because the two services report these
 * with different result codes. Each test makes its own administrator and, where needed, a role
 * with a fresh name.
 */
using System;
using FENVOZO.Lib.SingleSignOnServer;
using FENVOZO.Lib.SingleSignOnServer.ServiceResponses;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// What both role services offer, each behind its own keys.
    /// </summary>
    public abstract class RoleServiceContract : ServiceContract
    {
        /// <summary>
        /// Unlike the membership contract, the key's parameter name differs by service, so each
        /// subclass passes its own.
        /// </summary>
        protected RoleServiceContract(Site site, string path, Type service, string keyName)
            : base(site, path, service, keyName)
        {
        }

        /// <summary>
        /// The result of a call the service turns down, such as deleting a populated role:
        /// UnknownError on the site, Error in the library.
        /// </summary>
        protected abstract ServiceResponseBase.eResult Failed { get; }

        [Fact]
        public void KeyListsTheRolesAndUnknownKeyIsRefused()
        {
            ArrayServiceResponse roles = CallWithKey<ArrayServiceResponse>(Key(site.NewAdministrator()), "GetAllRoles");
            Assert.Equal(ServiceResponseBase.eResult.Success, roles.Result);
            // The "Public" role is expected to exist already on the site.
            Assert.Contains("Public", roles.Data);
            Assert.Equal(Refused, CallWithKey<ArrayServiceResponse>("unknown", "GetAllRoles").Result);
        }

        /// <summary>
        /// The fresh role gets the administrator as its only member. The role is then checked from
        /// four sides, refused as populated, emptied and finally deleted.
        /// </summary>
        [Fact]
        public void RolesAreCreatedFilledEmptiedAndDeleted()
        {
            string name = site.NewAdministrator();
            string key = Key(name);
            string role = Site.NewName();
            Assert.Equal(ServiceResponseBase.eResult.Success, CallWithKey<ServiceResponse>(key, "CreateRole", "roleName", role).Result);
            Assert.Equal(true, CallWithKey<ServiceResponse>(key, "RoleExists", "roleName", role).Data);
            // The reply of AddUsersToRoles is not checked; the following IsUserInRole shows
            // whether the user was added.
            CallWithKey<ServiceResponse>(key, "AddUsersToRoles", "usernames", new[] { name }, "roleNames", new[] { role });
            Assert.Equal(true, CallWithKey<ServiceResponse>(key, "IsUserInRole", "username", name, "roleName", role).Data);
            Assert.Contains(role, CallWithKey<ArrayServiceResponse>(key, "GetRolesForUser", "username", name).Data);
            // The role is fresh, so the administrator must be its one and only member.
            Assert.Equal(new object[] { name }, CallWithKey<ArrayServiceResponse>(key, "GetUsersInRole", "roleName", role).Data);
            Assert.Equal(new object[] { name }, CallWithKey<ArrayServiceResponse>(key, "FindUsersInRole", "roleName", role, "usernameToMatch", name).Data);

            // With throwOnPopulatedRole true, deleting a role that still has a member fails, and
            // the reply carries a message.
            ServiceResponse populated = CallWithKey<ServiceResponse>(key, "DeleteRole", "roleName", role, "throwOnPopulatedRole", true);
            Assert.Equal(Failed, populated.Result);
            Assert.NotEmpty(populated.Message);

            CallWithKey<ServiceResponse>(key, "RemoveUsersFromRoles", "usernames", new[] { name }, "roleNames", new[] { role });
            Assert.Equal(false, CallWithKey<ServiceResponse>(key, "IsUserInRole", "username", name, "roleName", role).Data);
            // Once the role is empty, the same delete succeeds.
            Assert.Equal(true, CallWithKey<ServiceResponse>(key, "DeleteRole", "roleName", role, "throwOnPopulatedRole", true).Data);
            Assert.Equal(false, CallWithKey<ServiceResponse>(key, "RoleExists", "roleName", role).Data);
        }

        [Fact]
        public void ApplicationNameIsReadAndSet()
        {
            string key = Key(site.NewAdministrator());
            Assert.Equal("/", CallWithKey<ServiceResponse>(key, "GetApplicationName").Data);
            try
            {
                Assert.Equal(ServiceResponseBase.eResult.Success, CallWithKey<ServiceResponse>(key, "SetApplicationName", "name", "/other").Result);
                Assert.Equal("/other", CallWithKey<ServiceResponse>(key, "GetApplicationName").Data);
                // The administrator is still one in another application, so may set the name back.
                Assert.Equal(ServiceResponseBase.eResult.Success, CallWithKey<ServiceResponse>(key, "SetApplicationName", "name", "/").Result);
            }
            finally
            {
                // Sets the name back even when an assertion fails, since other tests expect "/".
                CallWithKey<ServiceResponse>(key, "SetApplicationName", "name", "/");
            }
        }
    }

    /// <summary>
    /// The site's role service, behind session keys that it hands out itself.
    /// </summary>
    [Collection("Site")]
    public class RoleServiceTests : RoleServiceContract
    {
        /// <summary>
        /// Public, so that other tests can reach the site's role service by its path.
        /// </summary>
        public const string Path = "RoleService.asmx";

        public RoleServiceTests(Site site)
            : base(site, Path, typeof(RoleService), "sSessionKey")
        {
        }

        protected override ServiceResponseBase.eResult Refused
        {
            get { return ServiceResponseBase.eResult.InvalidSession; }
        }

        protected override ServiceResponseBase.eResult Failed
        {
            // The site's role service reports a refused delete as UnknownError.
            get { return ServiceResponseBase.eResult.UnknownError; }
        }

        /// <summary>
        /// Logs in through the role service's own AuthenticateSession and fails the test here if
        /// that doesn't succeed.
        /// </summary>
        protected override string Key(string name)
        {
            ServiceResponse session = Call<ServiceResponse>("AuthenticateSession", "username", name, "password", Site.Password);
            Assert.Equal(ServiceResponseBase.eResult.Success, session.Result);
            return (string)session.Data;
        }

        /// <summary>
        /// Roles are an administrator's to give.
        /// </summary>
        [Fact]
        public void PlainUserCannotGiveItselfTheAdministratorsRole()
        {
            // The call is refused with InvalidSession, and IsUserInRole, which a plain key may
            // still ask about itself, confirms that nothing was stored.
            string name = site.NewAccount();
            string key = Key(name);
            Assert.Equal(ServiceResponseBase.eResult.InvalidSession, CallWithKey<ServiceResponse>(key, "AddUsersToRoles",
                "usernames", new[] { name }, "roleNames", new[] { Utility.AdministratorRole }).Result);
            Assert.Equal(false, CallWithKey<ServiceResponse>(key, "IsUserInRole", "username", name, "roleName", Utility.AdministratorRole).Data);
        }

        [Fact]
        public void WrongPasswordFailsValidation()
        {
            ServiceResponse session = Call<ServiceResponse>("AuthenticateSession", "username", site.NewAccount(), "password", "wrong#123");
            // The site's role service reports a wrong password as FailedValidation, where its
            // membership service gives AuthenticationFailed.
            Assert.Equal(ServiceResponseBase.eResult.FailedValidation, session.Result);
            Assert.Null(session.Data);
        }
    }

    /// <summary>
    /// The library's role service, behind the service keys of the library's membership service.
    /// </summary>
    [Collection("Site")]
    public class LibraryRoleServiceTests : RoleServiceContract
    {
        /// <summary>
        /// The library's role service takes its key as sServiceKey.
        /// </summary>
        public LibraryRoleServiceTests(Site site)
            : base(site, "WebServices/RoleService.asmx", typeof(FENVOZO.Lib.SingleSignOnServer.WebServices.RoleService), "sServiceKey")
        {
        }

        protected override ServiceResponseBase.eResult Refused
        {
            get { return ServiceResponseBase.eResult.InvalidRegistration; }
        }

        protected override ServiceResponseBase.eResult Failed
        {
            get { return ServiceResponseBase.eResult.Error; }
        }

        protected override string Key(string name)
        {
            // Keys come from the library's membership service, as the library's role service has
            // no login of its own here.
            return LibraryMembershipServiceTests.GenerateSession(site, name);
        }
    }
}
