using System.Data.Common;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Builds a parameterised INSERT whose command returns the new IDENTITY value through ExecuteScalar.
    /// </summary>
    public sealed class SqlInsertCommandBuilder
    {
        private readonly string tableName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlInsertCommandBuilder"/> class.
        /// </summary>
        /// <param name="tableName">The table to insert into.</param>
        public SqlInsertCommandBuilder(string tableName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(tableName, nameof(tableName));

            this.tableName = tableName;
        }

        /// <summary>
        /// Gets the values of the new row.
        /// </summary>
        public ICollection<SqlColumnValue> Values { get; } = new List<SqlColumnValue>();

        /// <summary>
        /// Builds the command; the caller sets its connection and transaction.
        /// </summary>
        /// <param name="provider">The database provider factory.</param>
        /// <returns>The INSERT command, which selects the new identity as an int.</returns>
        public DbCommand Build(DbProviderFactory provider)
        {
            ValidationHelper.IsNotNull(provider, nameof(provider));
            if (this.Values.Count == 0)
            {
                throw new InvalidOperationException("An INSERT needs at least one value.");
            }

            var command = provider.CreateCommand();
            var parameters = this.Values.Select(value => value.AddParameter(provider, command)).ToList();
            command.CommandText = "INSERT INTO [" + this.tableName + "] ([" + string.Join("], [", this.Values.Select(value => value.ColumnName)) + "])"
                + " VALUES (" + string.Join(", ", parameters) + ");" + Environment.NewLine
                + "SELECT CAST(SCOPE_IDENTITY() AS int)";

            return command;
        }
    }
}
