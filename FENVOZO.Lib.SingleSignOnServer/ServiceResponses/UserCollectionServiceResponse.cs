/*
 * Carries a UserCollectionResult, the matching users and their total count, as the Data of a
 * service reply; a new reply starts with Data null.
 */
using System;

namespace FENVOZO.Lib.SingleSignOnServer.ServiceResponses
{
    [Serializable]
    public class UserCollectionServiceResponse:ServiceResponseBase
    {
        private UserCollectionResult m_oData;
        public UserCollectionResult Data
        {
            get { return m_oData; }
            set { m_oData = value; }
        }
        public UserCollectionServiceResponse()
            : base()
        {
            Data = null;
        }
    }
}
