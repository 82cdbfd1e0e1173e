/*
 * Holds a copy of one membership user's values in plain settable properties, with a public
 * parameterless constructor, so the response types can carry it. The constructor that takes a
 * MembershipUser copies every value in, and GetMembershipUser builds a new MembershipUser back out
 * of them. Each proxy is its own copy, so setting a property changes only the proxy and not the
 * user it came from.
 */
using System;
using System.Web;

using System.Web.Security;

namespace FENVOZO.Lib.SingleSignOnServer
{
    public class MembershipUserProxy
    {
        #region Backing Fields
        /// <summary>
        /// There is one field for each copied user value, and each is read and written only through
        /// the matching property below.
        /// </summary>
        private string  m_Comment;
        private DateTime m_CreationDate;
        private string m_Email;
        private bool m_IsApproved;
        private bool m_IsLockedOut;
        private bool m_IsOnline;
        private DateTime m_LastActivityDate;
        private DateTime m_LastLoginDate;
        private DateTime m_LastPasswordChangedDate;
        private DateTime m_LastLockOutDate;
        private String m_PasswordQuestion;
        private string m_ProviderName;
        private object m_ProviderUserKey;
        private string m_UserName;
        #endregion

        #region Constructors
        /// <summary>
        /// Starts from empty strings, false flags and DateTime.MinValue dates, so a proxy that is
        /// built bare has no null strings until something sets them.
        /// </summary>
        public MembershipUserProxy()
        {
            init();
        }
        /// <summary>
        /// Copies each of the user's values through the property setters, and a null user throws
        /// NullReferenceException on the first read. init is not called here because every field is
        /// assigned.
        /// </summary>
        public MembershipUserProxy(MembershipUser user)
        {
            Comment = user.Comment;
            CreationDate = user.CreationDate;
            Email = user.Email;
            IsApproved = user.IsApproved;
            IsLockedOut = user.IsLockedOut;
            IsOnline = user.IsOnline;
            LastActivityDate = user.LastActivityDate;
            LastLoginDate = user.LastLoginDate;
            LastActivityDate = user.LastActivityDate;
            LastPasswordChangedDate = user.LastPasswordChangedDate;
            PasswordQuestion = user.PasswordQuestion;
            ProviderName = user.ProviderName;
            ProviderUserKey = user.ProviderUserKey;
            UserName = user.UserName;
            LastLockOutDate = user.LastLockoutDate;
        }
        private void init()
        {
            m_Comment = "";
            m_CreationDate = DateTime.MinValue;
            m_Email = "";
            m_IsApproved = false;
            m_IsLockedOut = false;
            m_IsOnline = false;
            m_LastActivityDate = DateTime.MinValue;
            m_LastLoginDate = DateTime.MinValue;
            m_LastPasswordChangedDate = DateTime.MinValue;
            m_LastLockOutDate = DateTime.MinValue;
            m_PasswordQuestion = "";
            m_ProviderName = "";
            m_ProviderUserKey = "";
            m_UserName = "";
        }
        #endregion

        #region Properties
        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }
        public DateTime CreationDate
        {
            get { return m_CreationDate; }
            set { m_CreationDate = value; }
        }
        public string Email
        {
            get { return m_Email; }
            set { m_Email = value; }
        }
        public bool IsApproved
        {
            get { return m_IsApproved; }
            set { m_IsApproved = value; }
        }
        public bool IsLockedOut
        {
            get { return m_IsLockedOut; }
            set { m_IsLockedOut = value; }
        }
        public bool IsOnline
        {
            get { return m_IsOnline; }
            set { m_IsOnline = value; }
        }
        public DateTime LastActivityDate
        {
            get { return m_LastActivityDate; }
            set { m_LastActivityDate = value; }
        }
        public DateTime LastLoginDate
        {
            get { return m_LastLoginDate; }
            set { m_LastLoginDate = value; }
        }
        public DateTime LastPasswordChangedDate
        {
            get { return m_LastPasswordChangedDate; }
            set { m_LastPasswordChangedDate = value; }
        }
        public String PasswordQuestion
        {
            get { return m_PasswordQuestion; }
            set { m_PasswordQuestion = value; }
        }
        public string ProviderName
        {
            get { return m_ProviderName; }
            set { m_ProviderName = value; }
        }
        public object ProviderUserKey
        {
            get { return m_ProviderUserKey; }
            set { m_ProviderUserKey = value; }
        }
        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }
        public DateTime LastLockOutDate
        {
            get { return m_LastLockOutDate; }
            set { m_LastLockOutDate = value; }
        }
        #endregion

        /// <summary>
        /// Builds a fresh MembershipUser from the current property values, in the order that
        /// constructor takes them. ProviderName must name a membership provider configured for this
        /// application, or the constructor throws. IsOnline has no argument there, so the stored
        /// flag is not carried into the rebuilt user.
        /// </summary>
        public MembershipUser GetMembershipUser()
        {
           return new MembershipUser(ProviderName,UserName,ProviderUserKey,Email,PasswordQuestion,Comment,IsApproved,IsLockedOut,CreationDate,LastLoginDate,LastActivityDate,LastPasswordChangedDate,LastLockOutDate);  
        }
    }

}
