/*
 * Exposes the ASP.NET role provider through a SOAP web service, with a session key guarding each
 * call. A client first calls AuthenticateSession with a username and password. If they are valid,
 * the membership user's key is stored in a new saved session, and that session's key comes back in
 * the response Data. Later calls pass the key: queries only need a valid session, while calls that
 * change roles or the application name pass a null username to the two-argument check, which its
 * summary describes as administrator-only. Every web method builds a fresh response and catches
 * any exception, returning its message with an UnknownError result instead of letting it propagate
 * to the caller.
 */
using System.Web;
using System.Web.Services;
using System.Web.Security;
using System;
using FENVOZO.Lib.SingleSignOnServer;
using FENVOZO.Lib.SingleSignOnServer.ServiceResponses;

/// <summary>
/// Web Service for the role provider.
/// </summary>
[WebService(
    Namespace = "http://www.belvarex.com/Services/",
    Description = "This is the role provider service.")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class RoleService : WebService {
    public RoleService() {
    }

    /// <summary>
    /// Validates a session key against the active session list.
    /// </summary>
    /// <param name="sKey">The session key to validate.</param>
    /// <returns>True if the session key is valid. False otherwise.</returns>
    private bool ValidateSession(string sKey) {
        // Checks the key alone, with no account tied to the act; only the read-only query methods
        // below use this overload.
        return FENVOZO.Lib.SingleSignOnServer.Session.ValidateSession(sKey);
    }

    /// <summary>
    /// Validates a session key for an act on the account of username; with a null username, for
    /// an act that only an administrator may take.
    /// </summary>
    private bool ValidateSession(string sKey, string username) {
        // Every caller in this class passes null for username, so each state-changing method takes
        // the administrator-only path.
        return FENVOZO.Lib.SingleSignOnServer.Session.ValidateSession(sKey, username);
    }

    /// <summary>
    /// Called from each catch block after the response has already been given its message and
    /// UnknownError result.
    /// </summary>
    private void LogException(Exception ex) {
    }

    /// <summary>
    /// Authenticates a session with a username and password and returns the associated session key.
    /// </summary>
    /// <param name="username">The username to validate with.</param>
    /// <param name="password">THe password to validate with.</param>
    /// <returns>Action result and session ID.</returns>
    [WebMethod(Description = "Authenticates a session with a username and password and returns the associated session key.")]
    public ServiceResponse AuthenticateSession(string username, string password) {
        ServiceResponse svr = new ServiceResponse();
        try {
            // A false result leaves Data unset and creates no session, so the client gets
            // FailedValidation and no key.
            if (Membership.Provider.ValidateUser(username, password)) {
                // Result is set to Success before the session is built; if any later step throws,
                // the catch block overwrites it with UnknownError, so a failed save is not
                // reported as success.
                svr.Result = ServiceResponse.eResult.Success;
                // Build a new session
                Session session = new Session();
                // The session is initialized, then given the user id, and only then saved, so the
                // key placed in Data belongs to a stored session.
                session.Initialize();
                // Grab our user guid and insert it into the session
                MembershipUser user = Membership.GetUser(username);
                // If GetUser returns null or ProviderUserKey is not a Guid, this line throws, and
                // the catch turns it into UnknownError with no key returned.
                session.UserID = (Guid)user.ProviderUserKey;
                session.Save();

                // Return the new session key
                svr.Data = session.Key;
            } else {
                svr.Result = ServiceResponse.eResult.FailedValidation;
            }
        } catch (Exception ex) {
            // Data is left as it was, so a caller should check Result before reading Data.
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }

    [WebMethod( )]
    public ServiceResponse AddUsersToRoles(string sSessionKey, string[] usernames, string[] roleNames) {
        ServiceResponse svr = new ServiceResponse();
        try {
            // A null username asks the session check for the administrator-only case, because
            // adding role members changes access for other accounts.
            if (ValidateSession(sSessionKey, null)) {
                // The role provider adds each listed user to each listed role; for example, 2
                // users and 3 roles give 6 memberships.
                Roles.Provider.AddUsersToRoles(usernames, roleNames);
                svr.Result = ServiceResponse.eResult.Success;
            } else { svr.Result = ServiceResponse.eResult.InvalidSession; }
        } catch (Exception ex) {
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }
    [WebMethod]
    public ServiceResponse GetApplicationName(string sSessionKey) {
        ServiceResponse svr = new ServiceResponse();
        try {
            // Reading the application name needs only a valid session, with no account or
            // administrator check.
            if (ValidateSession(sSessionKey)) {
                svr.Data = Roles.Provider.ApplicationName;
                svr.Result = ServiceResponse.eResult.Success;
            } else { svr.Result = ServiceResponse.eResult.InvalidSession; }
        } catch (Exception ex) {
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }
    [WebMethod]
    public ServiceResponse SetApplicationName(string sSessionKey, string name) {
        ServiceResponse svr = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey, null)) {
                // Roles.Provider is shared across the application, so this change affects every
                // later role call through it, not only calls on this session.
                Roles.Provider.ApplicationName = name;
                svr.Result = ServiceResponse.eResult.Success;
            } else { svr.Result = ServiceResponse.eResult.InvalidSession; }
        } catch (Exception ex) {
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }
    [WebMethod]
    public ServiceResponse CreateRole(string sSessionKey, string roleName) {
        ServiceResponse svr = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey, null)) {
                Roles.Provider.CreateRole(roleName);
                svr.Result = ServiceResponse.eResult.Success;
            } else { svr.Result = ServiceResponse.eResult.InvalidSession; }
        } catch (Exception ex) {
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }
    [WebMethod]
    public ServiceResponse DeleteRole(string sSessionKey, string roleName, bool throwOnPopulatedRole) {
        ServiceResponse svr = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey, null)) {
                // Data holds the boolean that DeleteRole returns. With throwOnPopulatedRole true,
                // deleting a role that still has members throws, and the catch reports
                // UnknownError with the provider's message.
                svr.Data = Roles.Provider.DeleteRole(roleName, throwOnPopulatedRole);
                svr.Result = ServiceResponse.eResult.Success;
            } else { svr.Result = ServiceResponse.eResult.InvalidSession; }
        } catch (Exception ex) {
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }
    [WebMethod]
    public ArrayServiceResponse FindUsersInRole(string sSessionKey, string roleName, string usernameToMatch) {
        ArrayServiceResponse svr = new ArrayServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // The provider's array of matching usernames goes into the array response; how
                // usernameToMatch is matched is up to the configured provider.
                svr.Data = Roles.Provider.FindUsersInRole(roleName, usernameToMatch);
                svr.Result = ServiceResponse.eResult.Success;
            } else { svr.Result = ServiceResponse.eResult.InvalidSession; }
        } catch (Exception ex) {
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }
    [WebMethod]
    public ArrayServiceResponse GetAllRoles(string sSessionKey) {
        ArrayServiceResponse svr = new ArrayServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // Any valid session may list every role name the provider knows.
                svr.Data = Roles.Provider.GetAllRoles();
                svr.Result = ServiceResponse.eResult.Success;
            } else { svr.Result = ServiceResponse.eResult.InvalidSession; }
        } catch (Exception ex) {
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }
    [WebMethod]
    public ArrayServiceResponse GetRolesForUser(string sSessionKey, string username) {
        ArrayServiceResponse svr = new ArrayServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // Any valid session may read another user's roles, since the one-argument check
                // ties no account to the request.
                svr.Data = Roles.Provider.GetRolesForUser(username);
                svr.Result = ServiceResponse.eResult.Success;
            } else { svr.Result = ServiceResponse.eResult.InvalidSession; }
        } catch (Exception ex) {
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }
    [WebMethod]
    public ArrayServiceResponse GetUsersInRole(string sSessionKey, string roleName) {
        ArrayServiceResponse svr = new ArrayServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // The array of usernames in the role is returned as the provider gives it.
                svr.Data = Roles.Provider.GetUsersInRole(roleName);
                svr.Result = ServiceResponse.eResult.Success;
            } else { svr.Result = ServiceResponse.eResult.InvalidSession; }
        } catch (Exception ex) {
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }
    [WebMethod]
    public ServiceResponse IsUserInRole(string sSessionKey, string username, string roleName) {
        ServiceResponse svr = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // Data carries the boolean membership result. An unknown user or role may return
                // false or throw, depending on the provider, and a throw ends as UnknownError.
                svr.Data = Roles.Provider.IsUserInRole(username, roleName);
                svr.Result = ServiceResponse.eResult.Success;
            } else { svr.Result = ServiceResponse.eResult.InvalidSession; }
        } catch (Exception ex) {
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }
    [WebMethod]
    public ServiceResponse RemoveUsersFromRoles(string sSessionKey, string[] usernames, string[] roleNames) {
        ServiceResponse svr = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey, null)) {
                // This mirrors AddUsersToRoles: each listed user is removed from each listed role,
                // under the same administrator-only session check.
                Roles.Provider.RemoveUsersFromRoles(usernames, roleNames);
                svr.Result = ServiceResponse.eResult.Success;
            } else { svr.Result = ServiceResponse.eResult.InvalidSession; }
        } catch (Exception ex) {
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }
    [WebMethod]
    public ServiceResponse RoleExists(string sSessionKey, string roleName) {
        ServiceResponse svr = new ServiceResponse();
        try {
            if (ValidateSession(sSessionKey)) {
                // Data carries true or false for whether the role exists; a valid session is
                // enough to ask.
                svr.Data = Roles.Provider.RoleExists(roleName);
                svr.Result = ServiceResponse.eResult.Success;
            } else { svr.Result = ServiceResponse.eResult.InvalidSession; }
        } catch (Exception ex) {
            svr.Message = ex.Message;
            svr.Result = ServiceResponse.eResult.UnknownError;
            LogException(ex);
        }
        return svr;
    }
}
