using System;
using FENVOZO.Lib.SingleSignOnServer.ServiceResponses;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The site's role service, guarded by session keys.
    /// </summary>
    [Collection("Site")]
    public class RoleServiceTests
    {
        public const string Path = "RoleService.asmx";
        public const string Namespace = "http://www.belvarex.com/Services/";
        private readonly Site site;

        public RoleServiceTests(Site site)
        {
            this.site = site;
        }

        private T Call<T>(string method, params object[] arguments)
        {
            return site.Call<T>(Path, Namespace, method, arguments);
        }

        private string Authenticate(string name)
        {
            ServiceResponse session = Call<ServiceResponse>("AuthenticateSession", "username", name, "password", Site.Password);
            Assert.Equal(ServiceResponseBase.eResult.Success, session.Result);
            return (string)session.Data;
        }

        [Fact]
        public void SessionKeyListsTheRoles()
        {
            string key = Authenticate(site.NewAccount());
            ArrayServiceResponse roles = Call<ArrayServiceResponse>("GetAllRoles", "sSessionKey", key);
            Assert.Equal(ServiceResponseBase.eResult.Success, roles.Result);
            Assert.Contains("Public", roles.Data);
        }

        [Fact]
        public void WrongPasswordFailsValidationAndUnknownKeyIsAnInvalidSession()
        {
            ServiceResponse session = Call<ServiceResponse>("AuthenticateSession", "username", site.NewAccount(), "password", "wrong#123");
            Assert.Equal(ServiceResponseBase.eResult.FailedValidation, session.Result);
            Assert.Null(session.Data);
            Assert.Equal(ServiceResponseBase.eResult.InvalidSession, Call<ArrayServiceResponse>("GetAllRoles", "sSessionKey", "unknown").Result);
        }

        [Fact]
        public void RolesAreCreatedFilledEmptiedAndDeleted()
        {
            string name = site.NewAccount();
            string key = Authenticate(name);
            string role = Site.NewName();
            Assert.Equal(ServiceResponseBase.eResult.Success, Call<ServiceResponse>("CreateRole", "sSessionKey", key, "roleName", role).Result);
            Assert.Equal(true, Call<ServiceResponse>("RoleExists", "sSessionKey", key, "roleName", role).Data);
            Call<ServiceResponse>("AddUsersToRoles", "sSessionKey", key, "usernames", new[] { name }, "roleNames", new[] { role });
            Assert.Equal(true, Call<ServiceResponse>("IsUserInRole", "sSessionKey", key, "username", name, "roleName", role).Data);
            Assert.Equal(new object[] { name }, Call<ArrayServiceResponse>("GetUsersInRole", "sSessionKey", key, "roleName", role).Data);
            Assert.Equal(new object[] { name }, Call<ArrayServiceResponse>("FindUsersInRole", "sSessionKey", key, "roleName", role, "usernameToMatch", name).Data);

            ServiceResponse populated = Call<ServiceResponse>("DeleteRole", "sSessionKey", key, "roleName", role, "throwOnPopulatedRole", true);
            Assert.Equal(ServiceResponseBase.eResult.UnknownError, populated.Result);
            Assert.NotEmpty(populated.Message);

            Call<ServiceResponse>("RemoveUsersFromRoles", "sSessionKey", key, "usernames", new[] { name }, "roleNames", new[] { role });
            Assert.Equal(false, Call<ServiceResponse>("IsUserInRole", "sSessionKey", key, "username", name, "roleName", role).Data);
            Assert.Equal(true, Call<ServiceResponse>("DeleteRole", "sSessionKey", key, "roleName", role, "throwOnPopulatedRole", true).Data);
            Assert.Equal(false, Call<ServiceResponse>("RoleExists", "sSessionKey", key, "roleName", role).Data);
        }
    }
}
