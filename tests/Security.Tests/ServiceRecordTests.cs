/*
 * Checks the service-key and session-key records against the running site through the shared Site
 * fixture, with both the test process and the site using one database. Service rows are written
 * directly with Service.Insert and Update. The session row is made by the site through
 * AuthenticateSession and then changed with SQL through Site.Execute. Fresh names from
 * Site.NewName keep each test's rows apart, since the database is never cleared.
 */
using System;
using FENVOZO.Lib.SingleSignOnServer;
using FENVOZO.Lib.SingleSignOnServer.ServiceResponses;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The key records, written in this process through the SubSonic provider "Default" into the
    /// site's database, and checked by the site's services.
    /// </summary>
    [Collection("Site")]
    public class ServiceRecordTests
    {
        private readonly Site site;

        public ServiceRecordTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void InsertAndUpdateWriteTheRecordThatIsReadBack()
        {
            string id = Site.NewName();
            // A fixed time, rather than the clock, lets the values read back be compared exactly.
            DateTime created = new DateTime(2026, 1, 2, 3, 4, 5);
            // The arguments run id, key file, last-active date (null here), expiration and create
            // date, as the assertions after Update confirm.
            Service.Insert(id, "first.key", null, created.AddDays(1), created);
            Service record = new Service(id);
            Assert.Equal("first.key", record.KeyFile);
            Assert.Equal(created, record.CreateDate);
            Assert.Null(record.LastActiveDate);

            Service.Update(id, "second.key", created.AddHours(1), created.AddDays(2), created);
            record = new Service(id);
            Assert.Equal("second.key", record.KeyFile);
            Assert.Equal(created.AddHours(1), record.LastActiveDate);
            Assert.Equal(created.AddDays(2), record.ExpirationDate);
            // Loading a name that was never inserted gives a record with a null Id, with no
            // exception.
            Assert.Null(new Service(Site.NewName()).Id);
        }

        [Fact]
        public void ServiceKeyPastItsExpiryIsRefusedAndAValidOneIsMarkedActive()
        {
            string expired = Site.NewName();
            string valid = Site.NewName();
            // Both dates are in UTC. One key expired a minute ago and the other expires in ten
            // minutes.
            Service.Insert(expired, null, null, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddDays(-1));
            Service.Insert(valid, null, null, DateTime.UtcNow.AddMinutes(10), DateTime.UtcNow);
            Assert.Equal(ServiceResponseBase.eResult.InvalidRegistration, GetApplicationName(expired).Result);
            Assert.Equal(ServiceResponseBase.eResult.Success, GetApplicationName(valid).Result);
            // LastActiveDate was null at insert, so a non-null value shows that the successful
            // call wrote it.
            Assert.NotNull(new Service(valid).LastActiveDate);
        }

        [Fact]
        public void SessionKeyPastItsExpiryIsRefused()
        {
            string key = (string)site.Call<ServiceResponse>("MembershipService.asmx", typeof(MembershipService), "AuthenticateSession",
                "username", site.NewAccount(), "password", Site.Password).Data;
            Assert.True(Session.ValidateSession(key));

            // The count of 1 shows that exactly one row matched the key, so the refusals that
            // follow come only from the past expiry.
            Assert.Equal(1, Site.Execute("UPDATE sso_Session SET ExpirationDate = @p0 WHERE \"Key\" = @p1", DateTime.UtcNow.AddMinutes(-1), key));
            Assert.False(Session.ValidateSession(key));
            Assert.Equal(ServiceResponseBase.eResult.InvalidSession, site.Call<ServiceResponse>("MembershipService.asmx", typeof(MembershipService),
                "GetApplicationName", "sSessionKey", key).Result);
        }

        private ServiceResponse GetApplicationName(string key)
        {
            return site.Call<ServiceResponse>("WebServices/MembershipService.asmx", typeof(FENVOZO.Lib.SingleSignOnServer.WebServices.MembershipService), "GetApplicationName", "sSessionKey", key);
        }
    }
}
