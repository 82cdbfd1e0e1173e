// Stand-in for SubSonic 2's ActiveRecord, which no package registry serves: the table schema
// and the data providers, each provider reaching the database of the connection string of its name.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace SubSonic
{
    public enum TableType
    {
        Table
    }

    public class TableSchema
    {
        public class Table
        {
            /// <summary>
            /// This stub ignores the table type argument, while SubSonic's Table keeps it as its
            /// TableType property.
            /// </summary>
            public Table(string tableName, TableType tableType, DataProvider dataProvider)
            {
                Name = tableName;
                Provider = dataProvider;
            }

            public string Name { get; private set; }
            public DataProvider Provider { get; private set; }
            public string SchemaName { get; set; }
            public TableColumnCollection Columns { get; set; }
        }

        public class TableColumn
        {
            /// <summary>
            /// The table argument is ignored here, while SubSonic's TableColumn keeps the table it
            /// belongs to.
            /// </summary>
            public TableColumn(Table table)
            {
            }

            public string ColumnName { get; set; }
            public DbType DataType { get; set; }
            public int MaxLength { get; set; }
            public bool AutoIncrement { get; set; }
            public bool IsNullable { get; set; }
            public bool IsPrimaryKey { get; set; }
            public bool IsForeignKey { get; set; }
            public bool IsReadOnly { get; set; }
            public string DefaultSetting { get; set; }
            public string ForeignKeyTableName { get; set; }
        }

        public class TableColumnCollection : List<TableColumn>
        {
        }
    }

    /// <summary>
    /// A database: the connection string of the provider's name, opened through the ADO.NET
    /// factory of its providerName.
    /// </summary>
    public class DataProvider
    {
        private readonly Dictionary<string, TableSchema.Table> schemas = new Dictionary<string, TableSchema.Table>();

        public DataProvider(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void AddSchema(string tableName, TableSchema.Table schema)
        {
            lock (schemas)
                schemas[tableName] = schema;
        }

        public DbConnection OpenConnection()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[Name];
            if (settings == null)
                throw new ConfigurationErrorsException("No connection string is named " + Name + ".");
            DbConnection connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
            return connection;
        }
    }

    public class DataProviderCollection
    {
        private readonly Dictionary<string, DataProvider> providers = new Dictionary<string, DataProvider>();

        public DataProvider this[string name]
        {
            get
            {
                lock (providers)
                {
                    DataProvider provider;
                    if (!providers.TryGetValue(name, out provider))
                        providers[name] = provider = new DataProvider(name);
                    return provider;
                }
            }
        }
    }

    public static class DataService
    {
        private static readonly DataProviderCollection providers = new DataProviderCollection();

        public static DataProviderCollection Providers
        {
            get { return providers; }
        }

        public static DataProvider GetInstance(string providerName)
        {
            return providers[providerName];
        }
    }
}
