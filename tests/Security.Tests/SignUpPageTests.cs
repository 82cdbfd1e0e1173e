/*
 * Checks that the sign-up page shows its wizard and that an account made through it, as a person
 * would make it, can sign in through the role service. The roles then read back for that account
 * must be exactly the single role "Public".
 */
using System;
using System.Linq;
using FENVOZO.Lib.SingleSignOnServer.ServiceResponses;
using Xunit;

namespace Security.Tests
{
    [Collection("Site")]
    public class SignUpPageTests
    {
        private readonly Site site;

        public SignUpPageTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void SignUpCreatesAnAccountInTheRolePublic()
        {
            Assert.Contains("CreateUserWizard1", site.Get("CreateUser.aspx"));
            string name = site.NewAccount();

            ServiceResponse session = site.Call<ServiceResponse>(RoleServiceTests.Path, typeof(RoleService), "AuthenticateSession", "username", name, "password", Site.Password);
            Assert.Equal(ServiceResponseBase.eResult.Success, session.Result);
            ArrayServiceResponse roles = site.Call<ArrayServiceResponse>(RoleServiceTests.Path, typeof(RoleService), "GetRolesForUser", "sSessionKey", session.Data, "username", name);
            Assert.Equal(new object[] { "Public" }, roles.Data);
        }
    }
}
