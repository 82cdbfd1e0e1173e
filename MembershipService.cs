/*
 * Exposes the ASP.NET membership provider as SOAP web methods that are gated by session keys. A
 * client first calls AuthenticateSession with a username and password and gets a session key back
 * in Data. It then passes that key to the other methods. Each method checks the key through
 * Session.ValidateSession and, only if the check passes, forwards the call to Membership or
 * Membership.Provider, puts the outcome in Data and sets Result to Success. Otherwise Result is
 * set to InvalidSession, or to Error when an exception is caught, which is also logged. The class
 * holds no fields, so all shared state lives in the session store and the provider.
 */
using System;
using System.Web.Services;
using System.Web.Security;
using FENVOZO.Lib.SingleSignOnServer;
using FENVOZO.Lib.SingleSignOnServer.ServiceResponses;

/// <summary>
/// The binding claims Basic Profile 1.1 conformance, so each operation needs its own name;
/// overload-like variants are exposed with numeric suffixes such as GetUser1 to GetUser4 and
/// FindUsersByName1 and 2.
/// </summary>
[WebService(Namespace = "http://www.services.example/Services/", Description = "This is the membership web service portal.")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class MembershipService : WebService {

    /// <summary>
    /// No initialisation is needed, because the class has no fields; each call reads its state from
    /// the session store or the membership provider.
    /// </summary>
    public MembershipService() {
    }

    /// <summary>
    /// This one-argument check is the one used by most web methods, including the user lookups, the
    /// settings getters, ChangePassword, ResetPassword and ValidateUser. It returns whatever the
    /// session library decides for the key.
    /// </summary>
    private bool ValidateSession(string sKey) {
        return FENVOZO.Lib.SingleSignOnServer.Session.ValidateSession(sKey);
    }

    /// <summary>
    /// This check also passes a username. DeleteUser and UpdateUser pass the target account's name,
    /// while SetApplicationName, UnlockUser, the FindUsers methods and the GetAllUsers methods pass
    /// null. How the name affects the result is decided inside Session.ValidateSession.
    /// </summary>
    private bool ValidateSession(string sKey, string username) {
        return FENVOZO.Lib.SingleSignOnServer.Session.ValidateSession(sKey, username);
    }

    /// <summary>
    /// Logging is switched by Utility.AllowExceptionLogging, but callers always copy the exception
    /// message into the response first, so the client sees the error even when nothing is logged.
    /// </summary>
    private void LogException(Exception ex) {
        if (Utility.AllowExceptionLogging) {
            Utility.LogException(System.Reflection.Assembly.GetExecutingAssembly(), ex);
        }
    }

    /// <summary>
    /// This is the only web method that needs no session key, and it is the entry point for all the
    /// others. The key it returns in Data is what every later call must pass as sSessionKey.
    /// </summary>
    [WebMethod(Description = "Authenticates a session with a username and password and returns the associated session key.")]
    public ServiceResponse AuthenticateSession(string username, string password) {
        ServiceResponse response = new ServiceResponse();
        try {
            // Credentials are checked before any session is created, so a wrong password yields
            // AuthenticationFailed with Data left unset and nothing saved.
            if (Membership.Provider.ValidateUser(username, password)) {
                // Result is set to Success before the session is built. If Initialize, GetUser,
                // the cast or Save throws, the catch overwrites Result with Error and Data is
                // never assigned, so the client never gets a Success paired with a half-made key.
                response.Result = ServiceResponseBase.eResult.Success;
                FENVOZO.Lib.SingleSignOnServer.Session session = new FENVOZO.Lib.SingleSignOnServer.Session();
                session.Initialize();
                MembershipUser user = Membership.GetUser(username);
                // The cast requires the provider's user key to be a Guid. Any other key type
                // raises InvalidCastException, which lands in the catch as an Error response. A
                // null user from GetUser likewise ends as an Error.
                session.UserID = (Guid)user.ProviderUserKey;
                // The session is saved only after UserID is set, so the stored session is already
                // linked to the authenticated user when its key is handed out.
                session.Save();
                response.Data = session.Key;
            } else {
                response.Result = ServiceResponseBase.eResult.AuthenticationFailed;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            // This catch pattern repeats in every web method: Message gets the exception text,
            // Result becomes Error, and Data keeps whatever it held before the throw.
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Expire a session key.")]
    public ServiceResponse ExpireSession(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            // The key is validated before a Session is built from it, so an unknown or expired key
            // returns InvalidSession rather than attempting a Remove.
            if (ValidateSession(sSessionKey)) {
                FENVOZO.Lib.SingleSignOnServer.Session session = new FENVOZO.Lib.SingleSignOnServer.Session(sSessionKey);
                // After Remove, later calls that pass this key depend on Session.ValidateSession
                // rejecting it, and AuthenticateSession must be called again for a new key.
                session.Remove();
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Get the application name in the membership context")]
    public ServiceResponse GetApplicationName(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // The name is read from the shared provider, so it reflects any earlier
                // SetApplicationName call made in the same application.
                response.Data = Membership.Provider.ApplicationName;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Set the application name in the membership context.")]
    public ServiceResponse SetApplicationName(string sSessionKey, string name) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey, null)) {
                // Membership.Provider is the application-wide default provider, so this change
                // affects every later request served by the same application, not only the
                // caller's session.
                Membership.Provider.ApplicationName = name;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Change a user password")]
    public ServiceResponse ChangePassword(string sSessionKey, string username, string oldPassword, string newPassword) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // Success only means the provider call finished without throwing. The provider's
                // own answer is the boolean in Data, so Success with Data false means the provider
                // declined the change, for example because the old password did not match.
                response.Data = Membership.Provider.ChangePassword(username, oldPassword, newPassword);
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Change a user's password question and answer")]
    public ServiceResponse ChangePasswordQuestionAndAnswer(string sSessionKey, string username, string password, string newPasswordQuestion, string newPasswordAnswer) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // As with ChangePassword, the outcome of the change is the boolean in Data, not
                // Result.
                response.Data = Membership.Provider.ChangePasswordQuestionAndAnswer(username, password, newPasswordQuestion, newPasswordAnswer);
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Create a user account")]
    public CreateUserServiceResponse CreateUser(string sSessionKey, string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey) {
        CreateUserServiceResponse response = new CreateUserServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                CreateUserResult createResult = new CreateUserResult();
                // CreateStatus is passed as an out argument straight into a field of createResult,
                // so the provider's status travels back to the client alongside the wrapped user.
                // Clients should read CreateStatus to learn whether an account was made, because
                // Result is Success whenever the call returns without throwing.
                createResult.User = new MembershipUserProxy(Membership.Provider.CreateUser(username, password, email, passwordQuestion, passwordAnswer, isApproved, providerUserKey, out createResult.CreateStatus));
                response.Data = createResult;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Delete a user account.")]
    public ServiceResponse DeleteUser(string sSessionKey, string username, bool deleteAllRelatedData) {
        ServiceResponse response = new ServiceResponse();
        try {
            // This is one of two methods that pass the target username to the session check, so
            // the decision can take into account which account is being deleted.
            if (ValidateSession(sSessionKey, username)) {
                // Data holds the provider's boolean, so Success with false means the provider
                // reported that nothing was deleted.
                response.Data = Membership.Provider.DeleteUser(username, deleteAllRelatedData);
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets a value indicating whether the current membership provider allows for password resetting.")]
    public ServiceResponse GetEnablePasswordReset(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // This is a plain read of a provider setting. The same shape is used by
                // GetEnablePasswordRetrieval and by the other Get settings methods further down.
                response.Data = Membership.Provider.EnablePasswordReset;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets a value indicating if the membership provider allows retreval of passwords")]
    public ServiceResponse GetEnablePasswordRetrieval(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // The flag is returned as a boolean in Data. Whether GetPassword can succeed
                // depends on this provider setting.
                response.Data = Membership.Provider.EnablePasswordRetrieval;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets a collection of membership users, in a page of data, where the e-mail address contains the specified e-mail address to match.")]
    public UserCollectionServiceResponse FindUsersByEmail1(string sSessionKey, string emailToMatch, int pageIndex, int pageSize) {
        UserCollectionServiceResponse response = new UserCollectionServiceResponse();
        try {
            if (ValidateSession(sSessionKey, null)) {
                // Data must be created before the next line, because the out argument writes into
                // response.Data.TotalRecords. Reversing the two would throw a
                // NullReferenceException and return Error.
                response.Data = new UserCollectionResult();
                // Paging follows the provider's convention of a zero-based pageIndex. For example,
                // pageIndex 2 and pageSize 10 ask for matches 21 to 30. TotalRecords gets the
                // count of all matches, not just this page, so a client can work out how many
                // pages there are.
                response.Data.SetUserCollection(Membership.Provider.FindUsersByEmail(emailToMatch, pageIndex, pageSize, out response.Data.TotalRecords));
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets a collection of membership users, in a page of data, where the e-mail address contains the specified e-mail address to match.")]
    public UserCollectionServiceResponse FindUsersByEmail2(string sSessionKey, string emailToMatch) {
        UserCollectionServiceResponse response = new UserCollectionServiceResponse();
        try {
            if (ValidateSession(sSessionKey, null)) {
                response.Data = new UserCollectionResult();
                // This unpaged variant goes through the static Membership class, which uses the
                // default provider and returns every match in one collection.
                response.Data.SetUserCollection(Membership.FindUsersByEmail(emailToMatch));
                // With no provider total to use, the count is taken from the converted array.
                // Seven matches give TotalRecords 7, the same value a paged call would report for
                // the same search.
                response.Data.TotalRecords = response.Data.MatchingUsers.Length;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets a collection of membership users, in a page of data, where the user name contains the specified user name to match.")]
    public UserCollectionServiceResponse FindUsersByName1(string sSessionKey, string usernameToMatch, int pageIndex, int pageSize) {
        UserCollectionServiceResponse response = new UserCollectionServiceResponse();
        try {
            if (ValidateSession(sSessionKey, null)) {
                response.Data = new UserCollectionResult();
                // The same ordering rule as FindUsersByEmail1 applies: Data must exist before the
                // out argument writes TotalRecords into it.
                response.Data.SetUserCollection(Membership.Provider.FindUsersByName(usernameToMatch, pageIndex, pageSize, out response.Data.TotalRecords));
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets a collection of membership users, in a page of data, where the user name contains the specified user name to match.")]
    public UserCollectionServiceResponse FindUsersByName2(string sSessionKey, string usernameToMatch) {
        UserCollectionServiceResponse response = new UserCollectionServiceResponse();
        try {
            if (ValidateSession(sSessionKey, null)) {
                response.Data = new UserCollectionResult();
                // This returns all users whose names match, unpaged, through the default provider.
                response.Data.SetUserCollection(Membership.FindUsersByName(usernameToMatch));
                // TotalRecords equals the length of the returned array here, because the whole
                // result set is in one response.
                response.Data.TotalRecords = response.Data.MatchingUsers.Length;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets a collection of all the users in the database in pages of data.")]
    public UserCollectionServiceResponse GetAllUsers1(string sSessionKey, int pageIndex, int pageSize) {
        UserCollectionServiceResponse response = new UserCollectionServiceResponse();
        try {
            if (ValidateSession(sSessionKey, null)) {
                response.Data = new UserCollectionResult();
                // TotalRecords receives the provider's count of all users, while the collection
                // holds only the requested page. For example, 45 users with pageSize 20 and
                // pageIndex 2 gives 5 entries but TotalRecords 45.
                response.Data.SetUserCollection(Membership.Provider.GetAllUsers(pageIndex, pageSize, out response.Data.TotalRecords));
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets a collection of all the users in the database in pages of data.")]
    public UserCollectionServiceResponse GetAllUsers2(string sSessionKey) {
        UserCollectionServiceResponse response = new UserCollectionServiceResponse();
        try {
            if (ValidateSession(sSessionKey, null)) {
                response.Data = new UserCollectionResult();
                // This loads every user in one response, so the payload grows with the size of the
                // user store.
                response.Data.SetUserCollection(Membership.GetAllUsers());
                // The count equals the array length, because nothing is paged.
                response.Data.TotalRecords = response.Data.MatchingUsers.Length;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets the number of users currently accessing an application.")]
    public ServiceResponse GetNumberOfUsersOnline(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // The count is worked out by the provider using its own online window, and the
                // integer goes straight into Data.
                response.Data = Membership.Provider.GetNumberOfUsersOnline();
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets the password for the membership user from the membership data store.")]
    public ServiceResponse GetPassword(string sSessionKey, string username, string answer) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // Data carries the provider's returned password string. Any exception the provider
                // raises, such as when retrieval is disabled or the answer is wrong, reaches the
                // client only as Message with Result Error.
                response.Data = Membership.Provider.GetPassword(username, answer);
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets information from the data source for a user.")]
    public MembershipUserServiceResponse GetUser1(string sSessionKey, string username) {
        MembershipUserServiceResponse response = new MembershipUserServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // This uses the static Membership.GetUser(username) overload, unlike GetUser2,
                // which calls the provider with an explicit userIsOnline flag. The provider's user
                // is wrapped in MembershipUserProxy so that it can be sent through SOAP.
                response.Data = new MembershipUserProxy(Membership.GetUser(username));
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets information from the data source for a user. Provides an option to update the last-activity date/time stamp for the user.")]
    public MembershipUserServiceResponse GetUser2(string sSessionKey, string username, bool userIsOnline) {
        MembershipUserServiceResponse response = new MembershipUserServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // userIsOnline is passed through, so the caller decides whether the provider
                // updates the user's last-activity time.
                response.Data = new MembershipUserProxy(Membership.Provider.GetUser(username, userIsOnline));
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets the information from the data source for the membership user associated with the specified unique identifier.")]
    public MembershipUserServiceResponse GetUser3(string sSessionKey, object UserID) {
        MembershipUserServiceResponse response = new MembershipUserServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // UserID arrives as an object and is passed to the provider unchanged, so it must
                // match the provider's key type, such as the Guid that AuthenticateSession casts
                // to.
                response.Data = new MembershipUserProxy(Membership.GetUser(UserID));
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod(Description = "Gets the information from the data source for the membership user associated with the specified unique identifier. Updates the last-activity date/time stamp for the user, if specified.")]
    public MembershipUserServiceResponse GetUser4(string sSessionKey, object UserID, bool userIsOnline) {
        MembershipUserServiceResponse response = new MembershipUserServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // This is the same lookup by key as GetUser3, with the caller choosing whether the
                // lookup counts as user activity.
                response.Data = new MembershipUserProxy(Membership.GetUser(UserID, userIsOnline));
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse GetUserNameByEmail(string sSessionKey, string email) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // Data holds the name the default provider finds for the address, or whatever the
                // provider returns when there is no match.
                response.Data = Membership.GetUserNameByEmail(email);
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse GetMaxInvalidPasswordAttempts(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // This returns a provider setting. It sits with the other password-policy getters
                // below, which a client can combine to check a password before calling CreateUser
                // or ChangePassword.
                response.Data = Membership.Provider.MaxInvalidPasswordAttempts;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse GetMinRequiredNonAlphanumericCharacters(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // This is an integer setting that gives the minimum number of non-alphanumeric
                // characters a new password must contain.
                response.Data = Membership.Provider.MinRequiredNonAlphanumericCharacters;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse GetMinRequiredPasswordLength(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // This is an integer setting that gives the minimum password length the provider
                // enforces.
                response.Data = Membership.Provider.MinRequiredPasswordLength;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse GetPasswordAttemptWindow(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // The attempt window works together with MaxInvalidPasswordAttempts to decide when
                // a user is locked out. UnlockUser clears that state.
                response.Data = Membership.Provider.PasswordAttemptWindow;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse PasswordFormat(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // Data carries the provider's MembershipPasswordFormat enum value. Unlike its
                // neighbours, this method's name has no Get prefix.
                response.Data = Membership.Provider.PasswordFormat;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse GetPasswordStrengthRegularExpression(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // This returns the pattern string as the provider reports it, which may be empty
                // when no pattern is configured.
                response.Data = Membership.Provider.PasswordStrengthRegularExpression;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse GetRequiresQuestionAndAnswer(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // When this is true, GetPassword and ResetPassword on the provider expect the
                // answer argument.
                response.Data = Membership.Provider.RequiresQuestionAndAnswer;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse GetRequiresUniqueEmail(string sSessionKey) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // This is a boolean setting that tells clients whether CreateUser will require an
                // email address not already in use.
                response.Data = Membership.Provider.RequiresUniqueEmail;
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse ResetPassword(string sSessionKey, string username, string answer) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // Data holds the new password that the provider generates. A wrong answer or a
                // disabled reset surfaces as an Error response carrying the provider's message.
                response.Data = Membership.Provider.ResetPassword(username, answer);
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse UnlockUser(string sSessionKey, string userName) {
        ServiceResponse response = new ServiceResponse();
        try {
            // The session check runs with a null username. Data then gets the provider's boolean,
            // so Success with false means the user was not unlocked.
            if (ValidateSession(sSessionKey, null)) {
                response.Data = Membership.Provider.UnlockUser(userName);
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse UpdateUser(string sSessionKey, MembershipUserProxy user) {
        ServiceResponse response = new ServiceResponse();
        try {
            // user.UserName is read inside the try, so a null user argument raises a
            // NullReferenceException that returns Error rather than InvalidSession. The target
            // name goes to the two-argument session check, as in DeleteUser.
            if (ValidateSession(sSessionKey, user.UserName)) {
                // The proxy is turned back into a MembershipUser before being handed to the
                // provider, so only the fields the proxy carries can be saved.
                Membership.Provider.UpdateUser(user.GetMembershipUser());
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }

    [WebMethod]
    public ServiceResponse ValidateUser(string sSessionKey, string username, string password) {
        ServiceResponse response = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // Unlike AuthenticateSession, this only reports through Data whether the
                // credentials are valid. It needs an existing session and creates no new one.
                response.Data = Membership.Provider.ValidateUser(username, password);
                response.Result = ServiceResponseBase.eResult.Success;
            } else {
                response.Result = ServiceResponseBase.eResult.InvalidSession;
            }
        } catch (Exception ex) {
            response.Message = ex.Message;
            response.Result = ServiceResponseBase.eResult.Error;
            LogException(ex);
        }
        return response;
    }
}
