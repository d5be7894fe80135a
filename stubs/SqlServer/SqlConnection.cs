// Stands in for SQL Server's Microsoft.Data.SqlClient.SqlConnection: hands on to SQLite (Microsoft.Data.Sqlite).
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient
{
    /// <summary>
    /// A SQLite connection (SQLite connection string, e.g. <c>Data Source=events.db</c>) that knows the SQL Server
    /// functions the module's T-SQL calls, and whose commands translate that T-SQL.
    /// </summary>
    public class SqlConnection : SqliteConnection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlConnection"/> class.
        /// </summary>
        public SqlConnection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlConnection"/> class.
        /// </summary>
        /// <param name="connectionString">A SQLite connection string.</param>
        public SqlConnection(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Opens the connection and registers DATEDIFF, DATEADD and YEAR.
        /// </summary>
        public override void Open()
        {
            base.Open();
            CreateFunction<string, DateTime?, DateTime?, long?>("DATEDIFF", DateDiff, true);
            CreateFunction<string, long?, DateTime?, DateTime?>("DATEADD", DateAdd, true);
            CreateFunction("YEAR", (DateTime? date) => (long?)date?.Year, true);
        }

        /// <summary>
        /// Creates a command that translates the module's T-SQL (with the pending transaction, as SQLite's own commands).
        /// </summary>
        /// <returns>The new command.</returns>
        public override SqliteCommand CreateCommand() => new SqlCommand { Connection = this, CommandTimeout = DefaultTimeout, Transaction = Transaction };

        /// <summary>
        /// DATEDIFF(ss, a, b): the second boundaries crossed from a to b, as SQL Server counts them.
        /// </summary>
        private static long? DateDiff(string part, DateTime? start, DateTime? end)
        {
            CheckPart("DATEDIFF", part, "ss", "s", "second");
            return start is null || end is null ? null : (end.Value.Ticks / TimeSpan.TicksPerSecond) - (start.Value.Ticks / TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// DATEADD(year, n, d): 29 February plus one year is 28 February, as in SQL Server.
        /// </summary>
        private static DateTime? DateAdd(string part, long? number, DateTime? date)
        {
            CheckPart("DATEADD", part, "year", "yy", "yyyy");
            return number is null || date is null ? null : date.Value.AddYears((int)number.Value);
        }

        private static void CheckPart(string function, string part, params string[] names)
        {
            if (!names.Contains(part, StringComparer.OrdinalIgnoreCase))
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "The SQL Server stand-in does not support {0} with the date part '{1}'.", function, part));
            }
        }
    }
}
