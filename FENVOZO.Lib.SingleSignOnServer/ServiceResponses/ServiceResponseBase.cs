using System;

namespace FENVOZO.Lib.SingleSignOnServer.ServiceResponses
{    
    /// <summary>
    /// Marked serializable so the derived reply keeps the base result and message alongside Data
    /// when it is sent to clients.
    /// </summary>
    [Serializable]
    public class ArrayServiceResponse: ServiceResponseBase
    {
        #region Class Members
        /**
         * Name: Data
         * Type: Object[]
         * Description: Generic object container response.  If populated with success, the client will convert these to their native object types
         */
        private Object[] m_oData;

        #endregion

        #region Declaration Section
        /**
         * Name: Data
         * Type: Object[]
         * Description: Generic object container response.  If populated with success, the client will convert these to their native object types
         */
        public Object[] Data
        {
           get{ return m_oData; }
           set{ m_oData = value; }
        }
        #endregion

        #region Constructors
        /**
         * Name: Default: ArrayServiceResponse
         * Arguments: 
         * Description: Generic object container response.  If populated with success, the client will convert these to their native object types
         */
        public ArrayServiceResponse()
        {
            // Assigned explicitly although the field already defaults to null, so a new reply
            // carries no payload until a caller fills it; clients must check for null before
            // converting the elements.
            Data = null;
        }
        #endregion

    }

    [Serializable]
    public class ServiceResponseBase
    {
        #region Nested Types
        /**
        * Name: eResult
        * Type: Enum
        * Description: Success or Error code for service response.
        */
        public enum eResult
        {
            /// <summary>
            /// Unknown is the first member and therefore the enum's zero value, so a reply whose
            /// result was never set reads as Unknown rather than Success.
            /// </summary>
            Unknown,
            Success,
            Error,
            InvalidRegistration,
            AuthenticationFailed,
            InvalidSession,
            FailedValidation,
            UnknownError
        };
        #endregion

        #region Class Members
        /**
        * Name: Message
        * Type: String
        * Description: Any string message.  
        */
        private string m_Message;
        /**
         * Name: Result
         * Type: eResult
         * Description: Success or Error code for service response.
         */
        private eResult m_Result;
        #endregion

        #region Declaration Section
        /**
         * Name: Result
         * Type: eResult
         * Description: Success or Error code for service response.
         */
        public eResult Result
        {
            get { return m_Result; }
            set { m_Result = value; }
        }

        /**
         * Name: Message
         * Type: String
         * Description: Any string message.  
         */
        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }
        #endregion

        #region Constructors
        /**
         * Name: Default: ServiceResponseBase
         * Arguments: 
         * Description: Base response class for single sign on service
         */
        public ServiceResponseBase()
        {
            init();
        }
        #endregion

        #region Methods: Private
        /**
       * Name: init
       * Arguments: 
       * Description: Initializes class members
       */
        private void init()
        {
            // Set to Unknown so a reply is never taken as a success unless the service sets Result
            // explicitly.
            m_Result = eResult.Unknown;
            // An empty string instead of null lets callers read Message without a null check when
            // no text was supplied.
            m_Message = String.Empty;
        }

        #endregion

    }
}
