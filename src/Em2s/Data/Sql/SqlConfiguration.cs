using Microsoft.Extensions.Configuration;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Reads SQL connection strings from the configuration.
    /// </summary>
    public static class SqlConfiguration
    {
        private const string DefaultConnectionStringName = "Default";

        /// <summary>
        /// Gets the named connection string, else the one named "Default".
        /// </summary>
        /// <param name="configuration">The configuration; null has no connection string.</param>
        /// <param name="connectionStringName">The name of the connection string.</param>
        /// <returns>The connection string, or null when neither is set.</returns>
        public static string GetConnectionStringWithDefaultFallback(IConfiguration configuration, string connectionStringName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(connectionStringName, nameof(connectionStringName));
            if (configuration is null)
            {
                return null;
            }

            var connectionString = configuration.GetConnectionString(connectionStringName);
            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = configuration.GetConnectionString(DefaultConnectionStringName);
            }

            return string.IsNullOrEmpty(connectionString) ? null : connectionString;
        }
    }
}
