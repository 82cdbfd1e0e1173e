// Stand-in for SubSonic 2's ActiveRecord, which no package registry serves: only the members that
// this program calls, doing the work through ADO.NET against the provider's database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SubSonic.Utilities;

namespace SubSonic
{
    /// <summary>
    /// A record of one table row. Values are kept by column name; Save inserts a record that is
    /// marked new and updates it otherwise, by its primary key.
    /// </summary>
    [Serializable]
    public abstract class ActiveRecord<T> where T : ActiveRecord<T>, new()
    {
        private static TableSchema.Table schema;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        protected static TableSchema.Table BaseSchema
        {
            get { return schema; }
            set { schema = value; }
        }

        protected static bool IsSchemaInitialized
        {
            get { return schema != null; }
        }

        public bool IsNew { get; set; }

        protected void MarkNew()
        {
            IsNew = true;
        }

        /// <summary>
        /// Gives every column that has a default setting that value.
        /// </summary>
        protected void SetDefaults()
        {
            foreach (TableSchema.TableColumn column in BaseSchema.Columns)
            {
                if (!String.IsNullOrEmpty(column.DefaultSetting))
                    values[column.ColumnName] = column.DefaultSetting;
            }
        }

        /// <summary>
        /// The schema holds the database's column defaults, so these are the same as SetDefaults.
        /// </summary>
        protected void ForceDefaults()
        {
            SetDefaults();
        }

        protected TValue GetColumnValue<TValue>(string columnName)
        {
            object value;
            values.TryGetValue(columnName, out value);
            return (TValue)Utility.ChangeType(value, typeof(TValue));
        }

        protected void SetColumnValue(string columnName, object value)
        {
            values[columnName] = value;
        }

        protected void LoadByKey(object keyValue)
        {
            LoadByParam(PrimaryKey.ColumnName, keyValue);
        }

        /// <summary>
        /// Loads the first row whose column holds the value. Where no row does, the record stays
        /// unloaded.
        /// </summary>
        protected void LoadByParam(string columnName, object paramValue)
        {
            using (DbConnection connection = BaseSchema.Provider.OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM " + Quote(BaseSchema.Name) + " WHERE " + Quote(columnName) + " = " + AddParameter(command, paramValue);
                using (DbDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                        return;
                    for (int i = 0; i < reader.FieldCount; i++)
                        values[reader.GetName(i)] = reader.GetValue(i);
                    IsNew = false;
                }
            }
        }

        public void Save()
        {
            Save(String.Empty);
        }

        /// <summary>
        /// Inserts or updates the row. The user name is for audit columns, which no table here has.
        /// </summary>
        public void Save(string userName)
        {
            using (DbConnection connection = BaseSchema.Provider.OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                List<string> names = new List<string>();
                List<string> parameters = new List<string>();
                foreach (TableSchema.TableColumn column in BaseSchema.Columns)
                {
                    object value;
                    values.TryGetValue(column.ColumnName, out value);
                    names.Add(Quote(column.ColumnName));
                    parameters.Add(AddParameter(command, value));
                }
                if (IsNew)
                {
                    command.CommandText = "INSERT INTO " + Quote(BaseSchema.Name) + " (" + String.Join(", ", names) + ") VALUES (" + String.Join(", ", parameters) + ")";
                }
                else
                {
                    List<string> assignments = new List<string>();
                    for (int i = 0; i < names.Count; i++)
                        assignments.Add(names[i] + " = " + parameters[i]);
                    command.CommandText = "UPDATE " + Quote(BaseSchema.Name) + " SET " + String.Join(", ", assignments) + " WHERE " + Quote(PrimaryKey.ColumnName) + " = " + AddParameter(command, values[PrimaryKey.ColumnName]);
                }
                command.ExecuteNonQuery();
            }
            IsNew = false;
        }

        /// <summary>
        /// Deletes the row with this primary key.
        /// </summary>
        public static void Destroy(object keyID)
        {
            if (schema == null)
                new T();
            using (DbConnection connection = schema.Provider.OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM " + Quote(schema.Name) + " WHERE " + Quote(PrimaryKey.ColumnName) + " = " + AddParameter(command, keyID);
                command.ExecuteNonQuery();
            }
        }

        private static TableSchema.TableColumn PrimaryKey
        {
            get { return schema.Columns.Find(column => column.IsPrimaryKey); }
        }

        private static string Quote(string name)
        {
            return "\"" + name + "\"";
        }

        private static string AddParameter(DbCommand command, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@p" + command.Parameters.Count;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
            return parameter.ParameterName;
        }
    }

    /// <summary>
    /// A list of records of one table.
    /// </summary>
    [Serializable]
    public class ActiveList<ItemType, ListType> : List<ItemType>
        where ItemType : ActiveRecord<ItemType>, new()
        where ListType : ActiveList<ItemType, ListType>, new()
    {
    }

    /// <summary>
    /// A query against one table; no caller here runs one.
    /// </summary>
    public class Query
    {
        private readonly TableSchema.Table table;

        public Query(TableSchema.Table table)
        {
            this.table = table;
        }
    }
}
