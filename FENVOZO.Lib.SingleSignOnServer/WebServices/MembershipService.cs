/*
 * Exposes the ASP.NET membership system as SOAP web methods, each of which forwards one call to
 * Membership.Provider or the static Membership class and wraps the outcome in a response object.
 * Access is gated by a service key: GenerateSession checks a user's password and administrator
 * status, stores a new Service record that lasts one day, and returns its Id. Every other web
 * method except ExpireSession takes that Id as sSessionKey and runs ValidateServiceKey before
 * touching membership data. Results are reported as Success, InvalidRegistration or Error in the
 * Result field; on error the exception's Message is copied and the exception goes to LogException.
 * State shared between calls lives only in the stored Service records and the process-wide
 * membership provider.
 */
namespace FENVOZO.Lib.SingleSignOnServer.WebServices
{
    using System;
    using System.ComponentModel;
    using System.Web;
    using System.Web.Security;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using FENVOZO.Lib.SingleSignOnServer.ServiceResponses;
    using SubSonic;

    /// <summary>
    /// This is the membership web service portal.
    /// </summary>
    [
        WebService(Namespace = "http://services.example/Services/", Description = "This is the membership web service portal."),
        WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)
    ]
    public class MembershipService : WebService
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public MembershipService()
        {
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="ex">The exception.</param>
        protected virtual void LogException(Exception ex)
        {
        }

        /// <summary>
        /// Validates the service key.
        /// </summary>
        /// <param name="sServiceKey">The service key.</param>
        /// <returns>If validated, true, otherwise false.</returns>
        private bool ValidateServiceKey(string sServiceKey)
        {
            // Builds a Service through its key-taking constructor; the ExpirationDate on that
            // object decides the outcome below. The key is the Id that GenerateSession stored and
            // returned, and the web methods pass it in under the parameter name sSessionKey.
            Service service = new Service(sServiceKey);
            // Both sides of the comparison are UTC: GenerateSession writes ExpirationDate from
            // DateTime.UtcNow, and DateTime.Now.ToUniversalTime() reads the same clock in UTC. The
            // test is inclusive, so a key that expires at 09:00 UTC still passes at exactly 09:00
            // and fails at 09:01.
            if (service != null && service.ExpirationDate >= DateTime.Now.ToUniversalTime())
            {
                // Only LastActiveDate moves on an accepted call. ExpirationDate is left as it is,
                // so use does not extend a key: it lapses one day after GenerateSession however
                // often it is presented.
                service.LastActiveDate = DateTime.Now.ToUniversalTime();
                // The activity time is written before the caller's membership operation runs, so
                // the write stands even when that operation then throws. An exception from Save
                // itself propagates to the calling web method, whose catch reports Error rather
                // than InvalidRegistration.
                service.Save();
                return true;
            }
            // A lapsed key gives false, which each caller maps to InvalidRegistration without
            // calling Membership at all.
            return false;
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Get the application name in the membership context"
            )
        ]
        public ServiceResponse GetApplicationName(string sSessionKey)
        {
            // The response is created before the try block so that the catch can still fill in
            // Message and Result, and the same object is returned on every path. GenerateSession
            // and all the key-gated methods below share this shape.
            ServiceResponse Response = new ServiceResponse();
            try
            {
                // The key check runs first and inside the try. An error in the data store while
                // validating therefore comes back as Error, and no membership data is read for a
                // lapsed key.
                if (ValidateServiceKey(sSessionKey))
                {
                    // The name is read from the provider instance configured for this process and
                    // returned as a string in Data.
                    Response.Data = Membership.Provider.ApplicationName;
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    // Only Result is assigned on this path; Data and Message are left as the new
                    // response holds them.
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                // Only the exception's Message text goes back to the client; the exception object
                // itself is passed to LogException below.
                Response.Message = ex.Message;
                Response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                // LogException is virtual with an empty body here, so recording depends on a
                // subclass override. It is called after Message and Result are filled, so an
                // override that throws leaves this method with the exception instead of the
                // response.
                this.LogException(ex);
            }
            return Response;
        }

        /// <summary>
        /// Sets the name of the application.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Set the application name in the membership context."
            )
        ]
        public ServiceResponse SetApplicationName(string sSessionKey, string name)
        {
            ServiceResponse Response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // Membership.Provider is the single default provider shared by the whole
                    // application domain. This assignment therefore changes the application name
                    // for every later call from any client, not just for this key, and every later
                    // provider call in the process sees it.
                    Membership.Provider.ApplicationName = name;
                    // Success carries no Data here; it tells the caller only that the assignment
                    // ran without throwing.
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                Response.Message = ex.Message;
                Response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return Response;
        }

        /// <summary>
        /// Changes the password.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="oldPassword">The old password.</param>
        /// <param name="newPassword">The new password.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Change a user password"
            )
        ]
        public ServiceResponse ChangePassword(string sSessionKey, string username, string oldPassword, string newPassword)
        {
            ServiceResponse Response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // The provider's boolean goes into Data, so a rejected old password comes back
                    // as Result Success with Data false. Callers must read Data, not just Result,
                    // to learn whether the password changed. Any exception the provider raises,
                    // for example over the new password, is handled by the catch and returned as
                    // Error.
                    Response.Data = Membership.Provider.ChangePassword(username, oldPassword, newPassword);
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                // The provider's own exception text is what the client sees in Message.
                Response.Message = ex.Message;
                Response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return Response;
        }

        /// <summary>
        /// Changes the password question and answer.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="newPasswordQuestion">The new password question.</param>
        /// <param name="newPasswordAnswer">The new password answer.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Change a user's password question and answer"
            )
        ]
        public ServiceResponse ChangePasswordQuestionAndAnswer(string sSessionKey, string username, string password, string newPasswordQuestion
            , string newPasswordAnswer)
        {
            ServiceResponse Response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // As in ChangePassword, the provider's true or false passes through in Data,
                    // so a wrong current password still yields Result Success, with Data false.
                    Response.Data = Membership.Provider.ChangePasswordQuestionAndAnswer(username, password, newPasswordQuestion, newPasswordAnswer);
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                // The client receives the provider's exception message here, for example when the
                // new question or answer breaks a provider rule.
                Response.Message = ex.Message;
                Response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return Response;
        }

        /// <summary>
        /// Creates a user.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="email">The email.</param>
        /// <param name="passwordQuestion">The password question.</param>
        /// <param name="passwordAnswer">The password answer.</param>
        /// <param name="isApproved">if set to <c>true</c> [is approved].</param>
        /// <param name="providerUserKey">The provider user key.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Create a user account"
            )
        ]
        public CreateUserServiceResponse CreateUser(string sSessionKey, string username, string password, string email, string passwordQuestion
            , string passwordAnswer, bool isApproved, object providerUserKey)
        {
            // CreateUserServiceResponse carries a CreateUserResult in Data, pairing the created
            // user with the provider's status code.
            CreateUserServiceResponse Response = new CreateUserServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // The result object is created first because its CreateStatus field is the out
                    // target of the provider call below. An out argument must be a field or a
                    // variable, not a property, which is why CreateStatus is a field.
                    CreateUserResult Result = new CreateUserResult();
                    // Under the MembershipProvider contract, a refused creation such as a
                    // duplicate name or a rejected password is reported through CreateStatus
                    // rather than by throwing. Result can therefore be Success while CreateStatus
                    // names the failure, so callers must check it. The returned MembershipUser is
                    // wrapped in MembershipUserProxy before it enters the response.
                    Result.User = new MembershipUserProxy(Membership.Provider.CreateUser(username, password, email, passwordQuestion, passwordAnswer
                        , isApproved, providerUserKey, out Result.CreateStatus));
                    // Data is assigned only after the proxy has been built, so if building it
                    // throws, the response carries Error and no partial result.
                    Response.Data = Result;
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    // A lapsed key stops here before any account is created.
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the provider during creation, as opposed to status codes,
                // surface here as Error.
                Response.Message = ex.Message;
                Response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return Response;
        }

        /// <summary>
        /// Deletes a user.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="deleteAllRelatedData">if set to <c>true</c> [delete all related data].</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Delete a user account."
            )
        ]
        public ServiceResponse DeleteUser(string sSessionKey, string username, bool deleteAllRelatedData)
        {
            ServiceResponse Response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // Data holds the provider's boolean, and a false there still comes back with
                    // Result Success. deleteAllRelatedData is passed through unchanged; the
                    // provider decides what counts as related data.
                    Response.Data = Membership.Provider.DeleteUser(username, deleteAllRelatedData);
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                Response.Message = ex.Message;
                Response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return Response;
        }

        /// <summary>
        /// Gets the enable password reset.
        /// </summary>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets a value indicating whether the current membership provider allows for password resetting."
            )
        ]
        public ServiceResponse GetEnablePasswordReset(string sSessionKey)
        {
            ServiceResponse Response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // The boxed boolean tells a client whether ResetPassword below can work under
                    // the provider's current configuration.
                    Response.Data = Membership.Provider.EnablePasswordReset;
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                Response.Message = ex.Message;
                Response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return Response;
        }

        /// <summary>
        /// Gets the enable password retrieval.
        /// </summary>
        /// <returns></returns>
        [
            WebMethod(
                 Description = "Gets a value indicating if the membership provider allows retreval of passwords"
             )
        ]
        public ServiceResponse GetEnablePasswordRetrieval(string sSessionKey)
        {
            ServiceResponse Response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // When this setting is false, a provider refuses GetPassword with an
                    // exception, which that method returns as Error carrying the provider's
                    // message.
                    Response.Data = Membership.Provider.EnablePasswordRetrieval;
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    Response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                Response.Message = ex.Message;
                Response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return Response;
        }

        /// <summary>
        /// Finds the users by email.
        /// </summary>
        /// <param name="emailToMatch">The email to match.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets a collection of membership users, in a page of data, where the "
              + "e-mail address contains the specified e-mail address to match."
            )
        ]
        public UserCollectionServiceResponse FindUsersByEmail1(string sSessionKey, string emailToMatch, int pageIndex, int pageSize)
        {
            // UserCollectionServiceResponse holds a UserCollectionResult, which carries the
            // matching users and a TotalRecords count.
            UserCollectionServiceResponse response = new UserCollectionServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // The result object must exist before the next line, because the provider
                    // writes into its TotalRecords field through the out argument. Evaluating
                    // response.Data.TotalRecords while Data is null would throw.
                    response.Data = new UserCollectionResult();
                    // pageIndex is zero-based, and TotalRecords counts every match rather than the
                    // page. With 45 matching users, pageSize 20 and pageIndex 2, the page holds
                    // the last five users while TotalRecords is 45. The provider decides how
                    // emailToMatch is matched.
                    response.Data.SetUserCollection(Membership.Provider.FindUsersByEmail(emailToMatch, pageIndex, pageSize, out response.Data.TotalRecords));
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                // A provider rejecting the paging arguments, such as a negative pageIndex, is
                // handled here as Error.
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Finds the users by email.
        /// </summary>
        /// <param name="emailToMatch">The email to match.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets a collection of membership users, in a page of data, where the "
              + "e-mail address contains the specified e-mail address to match."
            )
        ]
        public UserCollectionServiceResponse FindUsersByEmail2(string sSessionKey, string emailToMatch)
        {
            UserCollectionServiceResponse response = new UserCollectionServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    response.Data = new UserCollectionResult();
                    // The static Membership.FindUsersByEmail is used without paging, so every
                    // match comes back in one response.
                    response.Data.SetUserCollection(Membership.FindUsersByEmail(emailToMatch));
                    // With no out count available, the total is taken from the length of
                    // MatchingUsers. This line has to follow SetUserCollection so the length
                    // reflects the matches just set.
                    response.Data.TotalRecords = response.Data.MatchingUsers.Length;
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Finds the name of the users by.
        /// </summary>
        /// <param name="usernameToMatch">The username to match.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets a collection of membership users, in a page of data, where the "
              + "user name contains the specified user name to match."
            )
        ]
        public UserCollectionServiceResponse FindUsersByName1(string sSessionKey, string usernameToMatch, int pageIndex, int pageSize)
        {
            UserCollectionServiceResponse response = new UserCollectionServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // As in FindUsersByEmail1, the result object must exist first because the
                    // provider fills its TotalRecords field through the out argument.
                    response.Data = new UserCollectionResult();
                    // Paging works as in FindUsersByEmail1. With 23 matches and pageSize 10,
                    // pageIndex 0 yields ten users, pageIndex 2 yields the last three, and
                    // TotalRecords is 23 in both.
                    response.Data.SetUserCollection(Membership.Provider.FindUsersByName(usernameToMatch, pageIndex, pageSize, out response.Data.TotalRecords));
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Finds the name of the users by.
        /// </summary>
        /// <param name="usernameToMatch">The username to match.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets a collection of membership users, in a page of data, where the "
              + "user name contains the specified user name to match."
            )
        ]
        public UserCollectionServiceResponse FindUsersByName2(string sSessionKey, string usernameToMatch)
        {
            UserCollectionServiceResponse response = new UserCollectionServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    response.Data = new UserCollectionResult();
                    // This is an unpaged static call: all users matching usernameToMatch come back
                    // in a single response.
                    response.Data.SetUserCollection(Membership.FindUsersByName(usernameToMatch));
                    // The total equals the number of users set just before, so Data.TotalRecords
                    // and MatchingUsers.Length agree.
                    response.Data.TotalRecords = response.Data.MatchingUsers.Length;
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets all users.
        /// </summary>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets a collection of all the users in the database in pages of data."
            )
        ]
        public UserCollectionServiceResponse GetAllUsers1(string sSessionKey, int pageIndex, int pageSize)
        {
            UserCollectionServiceResponse response = new UserCollectionServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    response.Data = new UserCollectionResult();
                    // Pages over every user of the provider's application. With 101 users and
                    // pageSize 50, the pages are 0, 1 and 2, the last holding one user, and
                    // TotalRecords is 101 for each of them.
                    response.Data.SetUserCollection(Membership.Provider.GetAllUsers(pageIndex, pageSize, out response.Data.TotalRecords));
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets all users.
        /// </summary>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets a collection of all the users in the database in pages of data."
            )
        ]
        public UserCollectionServiceResponse GetAllUsers2(string sSessionKey)
        {
            UserCollectionServiceResponse response = new UserCollectionServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    response.Data = new UserCollectionResult();
                    // The static Membership.GetAllUsers returns every user of the application in
                    // this single response, however large the store is.
                    response.Data.SetUserCollection(Membership.GetAllUsers());
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the number of users online.
        /// </summary>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets the number of users currently accessing an application."
            )
        ]
        public ServiceResponse GetNumberOfUsersOnline(string sSessionKey)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // The provider counts users whose last activity falls within
                    // Membership.UserIsOnlineTimeWindow. Calls to GetUser2 or GetUser4 with
                    // userIsOnline true move that activity time forward and so affect this count.
                    response.Data = Membership.Provider.GetNumberOfUsersOnline();
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="answer">The answer.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets the password for the membership user from the membership data store."
            )
        ]
        public ServiceResponse GetPassword(string sSessionKey, string username, string answer)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // The password is returned in Data as the provider gives it. A provider
                    // refuses with an exception when retrieval is disabled, when passwords are
                    // stored hashed, or when the answer is wrong, and that refusal reaches the
                    // client as Error with the provider's message.
                    response.Data = Membership.Provider.GetPassword(username, answer);
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                // Because of this handling, a refused retrieval and any other failure look the
                // same in Result; only Message differs.
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets information from the data source for a user.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets information from the data source for a user."
            )
        ]
        public MembershipUserServiceResponse GetUser1(string sSessionKey, string username)
        {
            MembershipUserServiceResponse response = new MembershipUserServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // The static Membership.GetUser overload for a user name performs the lookup.
                    // The MembershipUser it returns is wrapped in MembershipUserProxy before it is
                    // placed in Data.
                    response.Data = new MembershipUserProxy(Membership.GetUser(username));
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets information from the data source for a user.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets information from the data source for a user. Provides "
              + "an option to update the last-activity date/time stamp for the user."
            )
        ]
        public MembershipUserServiceResponse GetUser2(string sSessionKey, string username, bool userIsOnline)
        {
            MembershipUserServiceResponse response = new MembershipUserServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // userIsOnline is forwarded to the provider. When it is true, the provider
                    // records this lookup as activity by the user, which feeds
                    // GetNumberOfUsersOnline.
                    response.Data = new MembershipUserProxy(Membership.Provider.GetUser(username, userIsOnline));
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets information from the data source for a user.
        /// </summary>
        /// <param name="UserID">The user ID.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets the information from the data source for the membership "
              + "user associated with the specified unique identifier."
            )
        ]
        public MembershipUserServiceResponse GetUser3(string sSessionKey, object UserID)
        {
            MembershipUserServiceResponse response = new MembershipUserServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // UserID is the provider user key, typed as object and looked up through the
                    // static Membership.GetUser overload for a key. The value must be of a type
                    // the configured provider accepts as a key.
                    response.Data = new MembershipUserProxy(Membership.GetUser(UserID));
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets information from the data source for a user.
        /// </summary>
        /// <param name="UserID">The user ID.</param>
        /// <returns></returns>
        [
            WebMethod(
                Description = "Gets the information from the data source for the membership user "
              + "associated with the specified unique identifier. Updates the last-activity date/time"
              + " stamp for the user, if specified."
            )
        ]
        public MembershipUserServiceResponse GetUser4(string sSessionKey, object UserID, bool userIsOnline)
        {
            MembershipUserServiceResponse response = new MembershipUserServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // This is a key lookup with userIsOnline forwarded, so true updates the user's
                    // last-activity time just as in GetUser2.
                    response.Data = new MembershipUserProxy(Membership.GetUser(UserID, userIsOnline));
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the name of the user by email.
        /// </summary>
        /// <param name="email">The email.</param>
        /// <returns></returns>
        [
          WebMethod()
        ]
        public ServiceResponse GetUserNameByEmail(string sSessionKey, string email)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // The user name found for the address is returned as a string in Data. Whether
                    // an address can belong to more than one user is governed by the setting that
                    // GetRequiresUniqueEmail reports.
                    response.Data = Membership.GetUserNameByEmail(email);
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the max invalid password attempts.
        /// </summary>
        /// <returns></returns>
        [
            WebMethod()
        ]
        public ServiceResponse GetMaxInvalidPasswordAttempts(string sSessionKey)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // Works together with PasswordAttemptWindow. With a limit of 5 and a window of
                    // 10 minutes, five failed password or answer attempts within ten minutes lock
                    // the user until UnlockUser is called.
                    response.Data = Membership.Provider.MaxInvalidPasswordAttempts;
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the min required non alphanumeric characters.
        /// </summary>
        /// <returns></returns>
        [
            WebMethod()
        ]
        public ServiceResponse GetMinRequiredNonAlphanumericCharacters(string sSessionKey)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // This integer is the minimum number of characters that are neither letters
                    // nor digits. With a value of 1, "abcdefg1" is rejected and "abcdef!1" passes
                    // this check.
                    response.Data = Membership.Provider.MinRequiredNonAlphanumericCharacters;
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the min required password length.
        /// </summary>
        /// <returns></returns>
        [
          WebMethod()
        ]
        public ServiceResponse GetMinRequiredPasswordLength(string sSessionKey)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // This integer is the minimum password length. With a value of 7, a
                    // six-character password is rejected by CreateUser or ChangePassword, so a
                    // client can check length before sending a password.
                    response.Data = Membership.Provider.MinRequiredPasswordLength;
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the password attempt window.
        /// </summary>
        /// <returns></returns>
        [
          WebMethod()
        ]
        public ServiceResponse GetPasswordAttemptWindow(string sSessionKey)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // The provider states this window in minutes. Failed attempts are counted
                    // toward MaxInvalidPasswordAttempts only while they fall inside it.
                    response.Data = Membership.Provider.PasswordAttemptWindow;
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the password format.
        /// </summary>
        /// <returns></returns>
        [
            WebMethod()
        ]
        public ServiceResponse PasswordFormat(string sSessionKey)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // A MembershipPasswordFormat value (Clear, Hashed or Encrypted) is boxed into
                    // Data; under Hashed, GetPassword cannot return a password. The web method is
                    // published under the name PasswordFormat, without the Get prefix its
                    // neighbours use.
                    response.Data = Membership.Provider.PasswordFormat;
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the password strength regular expression.
        /// </summary>
        /// <returns></returns>
        [
            WebMethod()
        ]
        public ServiceResponse GetPasswordStrengthRegularExpression(string sSessionKey)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // The pattern string is returned unchanged. A new password must match it in
                    // addition to meeting the length and non-alphanumeric minimums reported above.
                    response.Data = Membership.Provider.PasswordStrengthRegularExpression;
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the requires question and answer.
        /// </summary>
        /// <returns></returns>
        [
            WebMethod()
        ]
        public ServiceResponse GetRequiresQuestionAndAnswer(string sSessionKey)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // When this is true, CreateUser needs a question and answer, and GetPassword
                    // and ResetPassword check the answer they are given.
                    response.Data = Membership.Provider.RequiresQuestionAndAnswer;
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the requires unique email.
        /// </summary>
        /// <returns></returns>
        [
           WebMethod()
        ]
        public ServiceResponse GetRequiresUniqueEmail(string sSessionKey)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // When this is true, a CreateUser call with an address that is already in use
                    // reports the duplicate through CreateStatus rather than creating the account.
                    response.Data = Membership.Provider.RequiresUniqueEmail;
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Resets the password.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="answer">The answer.</param>
        /// <returns></returns>
        [
            WebMethod()
        ]
        public ServiceResponse ResetPassword(string sSessionKey, string username, string answer)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // The provider generates a new password and returns it in Data. A wrong answer
                    // or a disabled reset arrives as Error, and failed answers count toward the
                    // lockout limit reported by GetMaxInvalidPasswordAttempts.
                    response.Data = Membership.Provider.ResetPassword(username, answer);
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                // The provider's message tells the client why the reset was refused; Result alone
                // reads Error for every cause.
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Unlocks the user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
        [
            WebMethod()
        ]
        public ServiceResponse UnlockUser(string sSessionKey, string userName)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // Data holds the provider's boolean; a name the provider cannot unlock gives
                    // Result Success with Data false.
                    response.Data = Membership.Provider.UnlockUser(userName);
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Updates the user.
        /// </summary>
        /// <param name="user">The user.</param>
        [
            WebMethod()
        ]
        public ServiceResponse UpdateUser(string sSessionKey, MembershipUserProxy user)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // The proxy is turned back into a MembershipUser before the provider stores
                    // it. If user is null, the method call throws, and the catch returns Error. No
                    // Data is set; Result alone reports the outcome.
                    Membership.Provider.UpdateUser(user.GetMembershipUser());
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Validates the user.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        [
           WebMethod()
        ]
        public ServiceResponse ValidateUser(string sSessionKey, string username, string password)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sSessionKey))
                {
                    // Data is true or false, so a wrong password gives Result Success with Data
                    // false. The provider also counts that failure toward lockout and reports a
                    // locked user as false.
                    response.Data = Membership.Provider.ValidateUser(username, password);
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Generates the session: a service key, for an administrator only (Utility.IsAdministrator).
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        [
            WebMethod()
        ]
        public ServiceResponse GenerateSession(string username, string password)
        {
            // This method takes no key, because it is the call that produces one; a client must
            // call it before any gated method.
            ServiceResponse response = new ServiceResponse();
            try
            {
                // The && short-circuits, so IsAdministrator is consulted only after the password
                // has been accepted. A failed ValidateUser here also counts toward the user's
                // lockout, as in the ValidateUser web method.
                if (Membership.Provider.ValidateUser(username, password) && Utility.IsAdministrator(username))
                {
                    // A new record is made with the parameterless constructor, and only the fields
                    // below are set. LastActiveDate is first written when ValidateServiceKey
                    // accepts the key.
                    Service service = new Service();
                    // The Id is a 50-character string from Utility.GetRandomString. It is the
                    // value clients send back as sSessionKey.
                    service.Id = Utility.GetRandomString(50);
                    // The expiry is one day from now in UTC, matching the UTC comparison in
                    // ValidateServiceKey. A key created at 14:30 UTC is accepted until 14:30 UTC
                    // the next day.
                    service.ExpirationDate = DateTime.UtcNow.AddDays(1);
                    service.CreateDate = DateTime.UtcNow;
                    // The record is written before the Id is handed out, so the key is in the
                    // store by the time a client can present it.
                    service.Save();
                    // The new key is the only Data a client needs from this call; it is passed as
                    // sSessionKey to the gated methods.
                    response.Data = service.Id;
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.Success;
                }
                else
                {
                    // A wrong password and a non-administrator both give InvalidRegistration with
                    // no Message, so the caller cannot tell which check failed.
                    response.Result = ServiceResponses.ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                // An error while saving the new record lands here, and no key is returned.
                response.Message = ex.Message;
                response.Result = ServiceResponses.ServiceResponseBase.eResult.Error;
                this.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// Expires the session.
        /// </summary>
        /// <param name="sServiceKey">The s service key.</param>
        [
            WebMethod()
        ]
        public void ExpireSession(string sServiceKey)
        {
            // Holding the key itself is what this call requires; there is no separate validation
            // step before it is used.
            try
            {
                // The key is passed straight to Service.Destroy. The caller gets nothing back,
                // whether or not a stored record matched it.
                Service.Destroy(sServiceKey);
            }
            catch (Exception ex)
            {
                // Being void, the method gives the caller no sign that anything failed; the
                // exception reaches only the LogException hook.
                LogException(ex);
            }
        }
    }
}
