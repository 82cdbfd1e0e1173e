/*
 * Exposes the default role provider as SOAP web methods for clients that hold a service key. Every
 * method follows the same path: it checks the key, calls Roles.Provider, and reports the outcome
 * through Result, Message and Data on a fresh response. A rejected key yields InvalidRegistration
 * without touching the provider. Any exception, including one thrown while the key is checked,
 * yields Error with the exception's message and is passed to LogException. Query methods put the
 * provider's answer in Data, while methods that only change roles leave Data null.
 */
using System;
using System.Web;
using System.Web.Services;

using System.Web.Security;

using FENVOZO.Lib.SingleSignOnServer;
using FENVOZO.Lib.SingleSignOnServer.ServiceResponses;

namespace FENVOZO.Lib.SingleSignOnServer.WebServices
{
    [WebService(Namespace = "http://www.sso-services.example/Services/", Description = "This is the role provider service.")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class RoleService : System.Web.Services.WebService
    {
        public RoleService()
        {
        }
        /// <summary>
        /// Every web method's catch block calls this after the response is filled in. The body here
        /// does nothing, so a subclass overrides it to record failures.
        /// </summary>
        protected virtual void LogException(Exception ex)
        {
            //placeholder for logging implementation if not written...
        }
        /// <summary>
        /// Accepts a key while its Service's ExpirationDate, compared in UTC, is not earlier than
        /// now. With an expiry of 12:00 UTC, a call at 11:59 passes and a call at 12:01 fails.
        /// </summary>
        private Boolean ValidateServiceKey(string sServiceKey)
        {
            Service oService = new Service(sServiceKey);
            if (oService != null && oService.ExpirationDate >= DateTime.Now.ToUniversalTime())
            {
                // This is stamped and saved only on success, so the record shows the last accepted
                // use rather than the last attempt, and every accepted request writes to it once.
                oService.LastActiveDate = DateTime.Now.ToUniversalTime();
                oService.Save();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds every listed user to every listed role in one provider call. If the provider
        /// refuses, it throws and the result is Error.
        /// </summary>
        [WebMethod]
        public ServiceResponse AddUsersToRoles(string sServiceKey,string[] usernames, string[] roleNames)
        {
            ServiceResponse oResponse = new ServiceResponse();
            try
            {
                // The check runs inside the try, so a failure in the Service constructor or in
                // Save becomes Error instead of escaping the web method.
                if (ValidateServiceKey(sServiceKey))
                {
                    Roles.Provider.AddUsersToRoles(usernames,roleNames);
                    oResponse.Result = ServiceResponseBase.eResult.Success;
                }
                else
                {
                    // Nothing reaches the provider on this path, and Data keeps the null set by
                    // the constructor.
                    oResponse.Result = ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                // Message carries only the exception's text, and the full exception goes only to
                // LogException.
                oResponse.Message = ex.Message;
                oResponse.Result = ServiceResponseBase.eResult.Error;
                LogException(ex);
            }
            return oResponse;
        }
        /// <summary>
        /// Reports, as a string in Data, the application name under which the default role provider
        /// currently stores roles.
        /// </summary>
        [WebMethod]
        public ServiceResponse GetApplicationName(string sServiceKey)
        {
            ServiceResponse oResponse = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sServiceKey))
                {
                    oResponse.Data = Roles.Provider.ApplicationName;
                    oResponse.Result = ServiceResponseBase.eResult.Success;
                }
                else
                {
                    oResponse.Result = ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                oResponse.Message = ex.Message;
                oResponse.Result = ServiceResponseBase.eResult.Error;
                LogException(ex);
            }
            return oResponse;
        }
        [WebMethod]
        public ServiceResponse SetApplicationName(string sServiceKey, string name)
        {
            ServiceResponse oResponse = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sServiceKey))
                {
                    // Roles.Provider is one instance shared by the whole application, so the new
                    // name applies to every later request from any client until it is set again.
                    Roles.Provider.ApplicationName = name;
                    oResponse.Result = ServiceResponseBase.eResult.Success;
                }
                else
                {
                    oResponse.Result = ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                oResponse.Message = ex.Message;
                oResponse.Result = ServiceResponseBase.eResult.Error;
                LogException(ex);
            }
            return oResponse;
        }
        /// <summary>
        /// Creates the role through the provider. A name the provider refuses surfaces as Error
        /// carrying the provider's message.
        /// </summary>
        [WebMethod]
        public ServiceResponse CreateRole(string sServiceKey, string roleName)
        {
            ServiceResponse oResponse = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sServiceKey))
                {
                    Roles.Provider.CreateRole(roleName);
                    oResponse.Result = ServiceResponseBase.eResult.Success;
                }
                else
                {
                    oResponse.Result = ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                oResponse.Message = ex.Message;
                oResponse.Result = ServiceResponseBase.eResult.Error;
                LogException(ex);
            }
            return oResponse;
        }
        [WebMethod]
        public ServiceResponse DeleteRole(string sServiceKey, string roleName, Boolean throwOnPopulatedRole)
        {
            ServiceResponse oResponse = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sServiceKey))
                {
                    // Data gets the provider's bool. When throwOnPopulatedRole is true, a role
                    // that still has members makes the provider throw, which becomes Error rather
                    // than a false Data.
                    oResponse.Data = Roles.Provider.DeleteRole(roleName, throwOnPopulatedRole);
                    oResponse.Result = ServiceResponseBase.eResult.Success;
                }
                else
                {
                    oResponse.Result = ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                oResponse.Message = ex.Message;
                oResponse.Result = ServiceResponseBase.eResult.Error;
                LogException(ex);
            }
            return oResponse;
        }
        [WebMethod]
        public ArrayServiceResponse FindUsersInRole(string sServiceKey, string roleName, string usernameToMatch)
        {
            ArrayServiceResponse oResponse = new ArrayServiceResponse();
            try
            {
                if (ValidateServiceKey(sServiceKey))
                {
                    // Puts in Data the names of users in the role whose names match
                    // usernameToMatch. How matching works, such as any wildcard support, is up to
                    // the provider.
                    oResponse.Data = Roles.Provider.FindUsersInRole(roleName, usernameToMatch);
                    oResponse.Result = ServiceResponseBase.eResult.Success;
                }
                else
                {
                    oResponse.Result = ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                oResponse.Message = ex.Message;
                oResponse.Result = ServiceResponseBase.eResult.Error;
                LogException(ex);
            }
            return oResponse;
        }
        [WebMethod]
        public ArrayServiceResponse GetAllRoles(string sServiceKey)
        {
            ArrayServiceResponse oResponse = new ArrayServiceResponse();
            try
            {
                if (ValidateServiceKey(sServiceKey))
                {
                    // Lists every role name the default provider knows, as the array placed in
                    // Data.
                    oResponse.Data = Roles.Provider.GetAllRoles();
                    oResponse.Result = ServiceResponseBase.eResult.Success;
                }
                else
                {
                    oResponse.Result = ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                oResponse.Message = ex.Message;
                oResponse.Result = ServiceResponseBase.eResult.Error;
                LogException(ex);
            }
            return oResponse;
        }
        [WebMethod]
        public ArrayServiceResponse GetRolesForUser(string sServiceKey, string username)
        {
            ArrayServiceResponse oResponse = new ArrayServiceResponse();
            try
            {
                if (ValidateServiceKey(sServiceKey))
                {
                    // Puts in Data the names of the roles that this user belongs to.
                    oResponse.Data = Roles.Provider.GetRolesForUser(username);
                    oResponse.Result = ServiceResponseBase.eResult.Success;
                }
                else
                {
                    oResponse.Result = ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                oResponse.Message = ex.Message;
                oResponse.Result = ServiceResponseBase.eResult.Error;
                LogException(ex);
            }
            return oResponse;
        }
        [WebMethod]
        public ArrayServiceResponse GetUsersInRole(string sServiceKey,string roleName)
        {
            ArrayServiceResponse oResponse = new ArrayServiceResponse();
            try
            {
                if (ValidateServiceKey(sServiceKey))
                {
                    // Puts in Data the names of the users who belong to this role.
                    oResponse.Data = Roles.Provider.GetUsersInRole(roleName);
                    oResponse.Result = ServiceResponseBase.eResult.Success;
                }
                else
                {
                    oResponse.Result = ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                oResponse.Message = ex.Message;
                oResponse.Result = ServiceResponseBase.eResult.Error;
                LogException(ex);
            }
            return oResponse;
        }
        [WebMethod]
        public ServiceResponse IsUserInRole(string sServiceKey,string username, string roleName)
        {
            ServiceResponse oResponse = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sServiceKey))
                {
                    // Data holds a boxed bool, so clients must check Result first, because on
                    // InvalidRegistration or Error it is null rather than false.
                    oResponse.Data = Roles.Provider.IsUserInRole(username, roleName);
                    oResponse.Result = ServiceResponseBase.eResult.Success;
                }
                else
                {
                    oResponse.Result = ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                oResponse.Message = ex.Message;
                oResponse.Result = ServiceResponseBase.eResult.Error;
                LogException(ex);
            }
            return oResponse;
        }
        [WebMethod]
        public ServiceResponse RemoveUsersFromRoles(string sServiceKey,string[] usernames, string[] roleNames)
        {
            ServiceResponse oResponse = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sServiceKey))
                {
                    // Works like AddUsersToRoles but removes every listed user from every listed
                    // role in one provider call, and a refusal from the provider becomes Error.
                    Roles.Provider.RemoveUsersFromRoles(usernames, roleNames);
                    oResponse.Result = ServiceResponseBase.eResult.Success;
                }
                else
                {
                    oResponse.Result = ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                oResponse.Message = ex.Message;
                oResponse.Result = ServiceResponseBase.eResult.Error;
                LogException(ex);
            }
            return oResponse;
        }
        [WebMethod]
        public ServiceResponse RoleExists(string sServiceKey, string roleName)
        {
            ServiceResponse oResponse = new ServiceResponse();
            try
            {
                if (ValidateServiceKey(sServiceKey))
                {
                    // Data holds a boxed bool. A rejected key leaves it null, and that must not be
                    // read as the role being absent.
                    oResponse.Data = Roles.Provider.RoleExists(roleName);
                    oResponse.Result = ServiceResponseBase.eResult.Success;
                }
                else
                {
                    oResponse.Result = ServiceResponseBase.eResult.InvalidRegistration;
                }
            }
            catch (Exception ex)
            {
                oResponse.Message = ex.Message;
                oResponse.Result = ServiceResponseBase.eResult.Error;
                LogException(ex);
            }
            return oResponse;
        }
    }
}
