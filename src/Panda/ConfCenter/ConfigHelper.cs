using Microsoft.Extensions.Configuration;
using System;
using System.Data.Common;
using System.IO;
using System.Reflection;

namespace Panda.ConfCenter
{
    /// <summary>
    /// 配置中心: the workflow database (provider, connection strings, kind) and the file roots,
    /// read from the "ConfCenter" settings section by Init.
    /// </summary>
    public static class ConfigHelper
    {
        public static string WorkflowConnectionString { get; set; }

        public static DBType WorkflowDbType { get; set; }

        /// <summary>
        /// Connection string of the read database; blank means the workflow database.
        /// </summary>
        public static string ReadConnectionString { get; set; }

        public static DbProviderFactory DbProviderFactory { get; set; }

        public static void Init(IConfiguration configuration)
        {
            var section = configuration.GetSection("ConfCenter");
            // The factory is named by its assembly-qualified type name and exposes the usual
            // public static Instance field of ADO.NET providers.
            var factoryType = Type.GetType(section["DbProviderFactory"], true);
            DbProviderFactory = (DbProviderFactory)factoryType.GetField("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            WorkflowDbType = Enum.Parse<DBType>(section["WorkflowDbType"], true);
            WorkflowConnectionString = section["WorkflowConnectionString"];
            ReadConnectionString = section["ReadConnectionString"];
            ConfigPath.Root = Path.Combine(AppContext.BaseDirectory, section["Root"]);
            ConfigPath.CityTempSolutionPath = Path.Combine(AppContext.BaseDirectory, section["CityTempSolutionPath"]);
        }

        /// <summary>
        /// A new, closed connection of the configured provider, on the given connection string
        /// or, when none is given, on the workflow one.
        /// </summary>
        public static DbConnection CreateConnection(string connectionString = null)
        {
            var connection = DbProviderFactory.CreateConnection();
            connection.ConnectionString = string.IsNullOrEmpty(connectionString) ? WorkflowConnectionString : connectionString;
            return connection;
        }

        /// <summary>
        /// The parts of a connection string: the database name is its "Database" key, which SQL
        /// Server also spells "Initial Catalog".
        /// </summary>
        public static ResolvedConnection ResolveConnectionString(string connectionString, DBType dbType)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            if (!builder.TryGetValue("Database", out var name) && dbType == DBType.SqlServer)
            {
                builder.TryGetValue("Initial Catalog", out name);
            }
            return new ResolvedConnection { dbName = Convert.ToString(name) };
        }
    }
}
