/*
 * Response whose untyped Data holds one result, such as a string or a bool, and stays null when
 * there is none.
 */
using System;
using System.Web;

namespace FENVOZO.Lib.SingleSignOnServer.ServiceResponses
{
    [Serializable]
    public class ServiceResponse:ServiceResponseBase
    {
        private Object m_oData;
        public Object Data
        {
            get { return m_oData; }
            set { m_oData = value; }
        }
        public ServiceResponse()
            : base()
        {
            Data = null;
        }
    }
}
