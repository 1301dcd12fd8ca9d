// Stands in for SQL Server's ADO.NET provider (Microsoft.Data.SqlClient's SqlClientFactory): the settings name
// this factory, and its connections run the T-SQL the program sends on an SQLite file (see TSqlTranslator).
using System.Data.Common;

namespace Stubs.SqlServer
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        private SqlServerStandInFactory()
        {
        }

        public override DbConnection CreateConnection()
        {
            return new SqlServerStandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new SqlServerStandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new SqlServerStandInParameter();
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new DbConnectionStringBuilder();
        }
    }
}
