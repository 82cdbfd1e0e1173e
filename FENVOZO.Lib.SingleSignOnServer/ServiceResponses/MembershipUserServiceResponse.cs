/*
 * Response that carries one membership user as a MembershipUserProxy, and Data stays null until
 * SetMembershipUser is called.
 */
using System;
using System.Linq;
using System.Web;

using System.Web.Security;

using FENVOZO.Lib.SingleSignOnServer;

namespace FENVOZO.Lib.SingleSignOnServer.ServiceResponses
{
    [Serializable]
    public class MembershipUserServiceResponse:ServiceResponseBase
    {
        private MembershipUserProxy m_oData;
        public MembershipUserProxy Data
        {
            get { return m_oData; }
            set { m_oData = value; }
        }
        public MembershipUserServiceResponse()
            : base()
        {
            Data = null;
        }
        /// <summary>
        /// This method initializes the object from a MembershipUser object.
        /// </summary>
        /// <param name="user">a MembershipUser object</param>
        public void SetMembershipUser(MembershipUser user)
        {
            // Replaces Data with a fresh copy of the user. A null user throws inside the proxy
            // constructor, so callers must check for null first.
            Data = new MembershipUserProxy(user);
        }
    }
}
