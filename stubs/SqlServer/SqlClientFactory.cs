// Stands in for SQL Server's Microsoft.Data.SqlClient.SqlClientFactory: hands on to SQLite (Microsoft.Data.Sqlite).
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient
{
    /// <summary>
    /// Makes the connections, commands and parameters of the SQL Server stand-in, which run on SQLite.
    /// </summary>
    public sealed class SqlClientFactory : DbProviderFactory
    {
        /// <summary>
        /// The only instance.
        /// </summary>
        public static readonly SqlClientFactory Instance = new SqlClientFactory();

        private SqlClientFactory()
        {
        }

        /// <inheritdoc />
        public override DbConnection CreateConnection() => new SqlConnection();

        /// <inheritdoc />
        public override DbCommand CreateCommand() => new SqlCommand();

        /// <inheritdoc />
        public override DbParameter CreateParameter() => new SqliteParameter();
    }
}
