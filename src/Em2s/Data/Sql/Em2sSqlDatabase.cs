using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Keeps the database at the schema version the events module requires.
    /// </summary>
    public static class Em2sSqlDatabase
    {
        private const int RequiredVersion = 1;
        private const string VersionTable = "DatabaseVersion";
        private const string SchemaResourceName = "FendaVia.Em2s.Events.Sql.Schema.sql";

        /// <summary>
        /// Brings a database that is behind the required version up with the embedded schema script, in one
        /// transaction, and records the version; a database at the version is left alone.
        /// </summary>
        /// <param name="provider">The database provider factory.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="caller">The repository that needs the database.</param>
        /// <exception cref="InvalidOperationException">The database is at a later version.</exception>
        public static void CheckRequiredDatabaseVersion(DbProviderFactory provider, string connectionString, object caller)
        {
            ValidationHelper.IsNotNull(provider, nameof(provider));
            ValidationHelper.IsNotNullOrWhiteSpace(connectionString, nameof(connectionString));
            ValidationHelper.IsNotNull(caller, nameof(caller));

            using (var connection = provider.CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();

                var version = GetVersion(connection);
                if (version == RequiredVersion)
                {
                    return;
                }

                if (version > RequiredVersion)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                        "The database is at version {0}, but {1} requires version {2}.", version, caller.GetType().Name, RequiredVersion));
                }

                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var batch in ReadSchemaBatches())
                    {
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = batch;
                            command.Transaction = transaction;
                            command.ExecuteNonQuery();
                        }
                    }

                    var insert = new SqlInsertCommandBuilder(VersionTable)
                    {
                        Values = { new SqlColumnValue("Version", DbType.Int32, RequiredVersion) }
                    };
                    using (var command = insert.Build(provider))
                    {
                        command.Connection = connection;
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// The recorded version, 0 when the version table does not exist yet.
        /// </summary>
        private static int GetVersion(DbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT MAX([Version]) FROM [" + VersionTable + "]";
                try
                {
                    var version = command.ExecuteScalar();
                    return version is null || version is DBNull ? 0 : Convert.ToInt32(version, CultureInfo.InvariantCulture);
                }
                catch (DbException)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The batches of the schema script, split at its GO lines.
        /// </summary>
        private static IEnumerable<string> ReadSchemaBatches()
        {
            using (var stream = typeof(Em2sSqlDatabase).Assembly.GetManifestResourceStream(SchemaResourceName))
            using (var reader = new StreamReader(stream))
            {
                return Regex.Split(reader.ReadToEnd(), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
                    .Where(batch => !string.IsNullOrWhiteSpace(batch))
                    .ToList();
            }
        }
    }
}
