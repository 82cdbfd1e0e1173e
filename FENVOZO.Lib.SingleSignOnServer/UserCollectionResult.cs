using System;
using System.Linq;
using System.Web;
using System.Web.Security;

namespace FENVOZO.Lib.SingleSignOnServer
{
	/// <summary>
	/// A serializable page of users. TotalRecords keeps a provider's total of all matches; where
	/// none was set it is the array length.
	/// </summary>
	[Serializable]
    public class UserCollectionResult 
	{
		public int TotalRecords;
		MembershipUserProxy[] m_oMatchingUsers;
		public MembershipUserProxy[] MatchingUsers
		{
			get
			{
				return m_oMatchingUsers;
			}
			set
			{
				m_oMatchingUsers = value;
			}
		}
		public UserCollectionResult()
		{
			TotalRecords = 0;
			MatchingUsers = null;
		}
		/// <summary>
		/// Returns a MembershipUserCollection from the MatchingUsers array.
		/// </summary>
		/// <returns>a new MembershipUserCollection object</returns>
		public MembershipUserCollection GetUserCollection()
		{
			if (MatchingUsers!=null)
			{
				MembershipUserCollection oCollection = new MembershipUserCollection();
				for (int i = 0; i < MatchingUsers.Length; i++)
				{
					oCollection.Add(MatchingUsers[i].GetMembershipUser());
				}
				return oCollection;
			}
			else
				return null;
		}
		/// <summary>
		/// Sets the data in this object's properties from a MembershipUserCollection object.
		/// </summary>
		/// <param name="users">a MembershipUserCollection object</param>
		public void SetUserCollection(MembershipUserCollection users)
		{
			MatchingUsers = new MembershipUserProxy[0];
			if ((users != null)&&(users.Count > 0))
			{
				MatchingUsers = new MembershipUserProxy[users.Count];
				int i = 0;
				foreach (MembershipUser u in users)
				{
					MatchingUsers[i] = new MembershipUserProxy(u);
					i++;
				}
				TotalRecords = Math.Max(TotalRecords, MatchingUsers.Length);
			}
		}

    }
}
