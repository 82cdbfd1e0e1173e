/*
 * Carries a CreateUserResult, holding the created user and the provider's status, as the Data of a
 * service reply; a new reply starts with Data null.
 */
using System;

namespace FENVOZO.Lib.SingleSignOnServer.ServiceResponses
{
    [Serializable]
    public class CreateUserServiceResponse:ServiceResponseBase
    {
        private CreateUserResult m_oData;
        public CreateUserResult Data
        {
            get { return m_oData; }
            set { m_oData = value; }
        }
        public CreateUserServiceResponse()
            : base()
        {
            Data = null;
        }
    }
}
