// Stands in for EF Core's SQL Server provider (UseSqlServer): hands on to SQLite (UseSqlite).
using System.Data.Common;

namespace Microsoft.EntityFrameworkCore
{
    /// <summary>
    /// UseSqlServer for the SQL Server stand-in: the context runs on SQLite.
    /// </summary>
    public static class SqlServerDbContextOptionsExtensions
    {
        /// <summary>
        /// Configures the context to use the given connection (and so the transactions begun on it).
        /// </summary>
        /// <param name="optionsBuilder">The options builder.</param>
        /// <param name="connection">An open or closed connection; the context does not dispose it.</param>
        /// <returns>The options builder.</returns>
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, DbConnection connection) =>
            optionsBuilder.UseSqlite(connection);

        /// <summary>
        /// Configures the context to connect with a SQLite connection string, e.g. <c>Data Source=events.db</c>.
        /// </summary>
        /// <param name="optionsBuilder">The options builder.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>The options builder.</returns>
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString) =>
            optionsBuilder.UseSqlite(connectionString);
    }
}
