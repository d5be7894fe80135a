using System.Data.Common;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Builds a parameterised DELETE of the rows that match every condition of <see cref="Where"/>.
    /// </summary>
    public sealed class SqlDeleteCommandBuilder
    {
        private readonly string tableName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlDeleteCommandBuilder"/> class.
        /// </summary>
        /// <param name="tableName">The table to delete from.</param>
        public SqlDeleteCommandBuilder(string tableName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(tableName, nameof(tableName));

            this.tableName = tableName;
        }

        /// <summary>
        /// Gets the equality conditions, joined by AND.
        /// </summary>
        public ICollection<SqlColumnValue> Where { get; } = new List<SqlColumnValue>();

        /// <summary>
        /// Builds the command; the caller sets its connection and transaction.
        /// </summary>
        /// <param name="provider">The database provider factory.</param>
        /// <returns>The DELETE command.</returns>
        public DbCommand Build(DbProviderFactory provider)
        {
            ValidationHelper.IsNotNull(provider, nameof(provider));
            if (this.Where.Count == 0)
            {
                // A DELETE without a condition would empty the table.
                throw new InvalidOperationException("A DELETE needs at least one condition.");
            }

            var command = provider.CreateCommand();
            var conditions = this.Where.Select(value => "[" + value.ColumnName + "] = " + value.AddParameter(provider, command)).ToList();
            command.CommandText = "DELETE FROM [" + this.tableName + "] WHERE " + string.Join(" AND ", conditions);

            return command;
        }
    }
}
