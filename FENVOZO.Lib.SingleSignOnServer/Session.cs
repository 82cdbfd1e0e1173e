using System;
using System.Data;
using System.Web.Security;
using SubSonic;
namespace FENVOZO.Lib.SingleSignOnServer{
	/// <summary>
	/// This is an ActiveRecord class which wraps the sso_Session table: the session keys that the
	/// site's services hand out and check.
	/// </summary>
	[Serializable]
	public class Session : ActiveRecord<Session>
	{
		#region .ctors
		
		/// <summary>
		/// A new record is marked new, so Save inserts it instead of updating.
		/// </summary>
		public Session()
		{
			SetSQLProps();
			MarkNew();
		}
		
		/// <summary>
		/// Loads by primary key, which is the session key. If no row matches, the object is still
		/// built, just without loaded values.
		/// </summary>
		public Session(object keyID)
		{
			SetSQLProps();
			LoadByKey(keyID);
		}
		
		protected static void SetSQLProps() { GetTableSchema(); }
		
		#endregion
		
		#region Schema
		
		private static void GetTableSchema()
		{
			if(!IsSchemaInitialized)
			{
				TableSchema.Table schema = new TableSchema.Table("sso_Session", TableType.Table, DataService.GetInstance("Default"));
				schema.Columns = new TableSchema.TableColumnCollection();
				schema.SchemaName = @"dbo";
				
				TableSchema.TableColumn colvarKey = new TableSchema.TableColumn(schema);
				colvarKey.ColumnName = "Key";
				colvarKey.DataType = DbType.String;
				colvarKey.MaxLength = 50;
				colvarKey.IsNullable = false;
				colvarKey.IsPrimaryKey = true;
				schema.Columns.Add(colvarKey);
				
				TableSchema.TableColumn colvarUserID = new TableSchema.TableColumn(schema);
				colvarUserID.ColumnName = "UserID";
				colvarUserID.DataType = DbType.Guid;
				colvarUserID.IsNullable = true;
				schema.Columns.Add(colvarUserID);
				
				TableSchema.TableColumn colvarExpirationDate = new TableSchema.TableColumn(schema);
				colvarExpirationDate.ColumnName = "ExpirationDate";
				colvarExpirationDate.DataType = DbType.DateTime;
				colvarExpirationDate.IsNullable = true;
				schema.Columns.Add(colvarExpirationDate);
				
				BaseSchema = schema;
				DataService.Providers["Default"].AddSchema("sso_Session",schema);
			}
		}
		
		#endregion
		
		#region Props
		
		public string Key 
		{
			get { return GetColumnValue<string>("Key"); }
			set { SetColumnValue("Key", value); }
		}
		
		public Guid UserID 
		{
			get { return GetColumnValue<Guid>("UserID"); }
			set { SetColumnValue("UserID", value); }
		}
		
		#endregion
		
		/// <summary>
		/// Gives the session a new key that expires one day on.
		/// </summary>
		public void Initialize()
		{
			Key = Utility.GetRandomString(50);
			SetColumnValue("ExpirationDate", DateTime.UtcNow.AddDays(1));
		}
		
		/// <summary>
		/// Deletes the session, so its key is no longer valid.
		/// </summary>
		public void Remove()
		{
			Destroy(Key);
		}
		
		/// <summary>
		/// A key is valid while it is stored and its expiry, compared in UTC, has not passed.
		/// </summary>
		public static bool ValidateSession(string sKey)
		{
			Session session = new Session(sKey);
			return session.GetColumnValue<DateTime?>("ExpirationDate") >= DateTime.UtcNow;
		}
		
		/// <summary>
		/// A valid key may act on its own user's account, named by username; an administrator's
		/// (Utility.IsAdministrator) may act on any. With a null username, only an
		/// administrator's key is accepted.
		/// </summary>
		public static bool ValidateSession(string sKey, string username)
		{
			if (!ValidateSession(sKey))
				return false;
			MembershipUser user = Membership.GetUser(new Session(sKey).UserID);
			return user != null && ((username != null && user.UserName == username) || Utility.IsAdministrator(user.UserName));
		}
	}
}
