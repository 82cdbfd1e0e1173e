using System;
using System.Web.Security;

namespace FENVOZO.Lib.SingleSignOnServer
{
	/// <summary>
	/// The created user and the provider's status for a CreateUser call.
	/// </summary>
	[Serializable]
    public class CreateUserResult 
	{
		public MembershipUserProxy User;
		public MembershipCreateStatus CreateStatus;
    }
}
