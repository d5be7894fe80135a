using System.Data.Common;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Builds a parameterised UPDATE of the rows that match every condition of <see cref="Where"/>.
    /// </summary>
    public sealed class SqlUpdateCommandBuilder
    {
        private readonly string tableName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlUpdateCommandBuilder"/> class.
        /// </summary>
        /// <param name="tableName">The table to update.</param>
        public SqlUpdateCommandBuilder(string tableName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(tableName, nameof(tableName));

            this.tableName = tableName;
        }

        /// <summary>
        /// Gets the new values (the SET list).
        /// </summary>
        public ICollection<SqlColumnValue> Values { get; } = new List<SqlColumnValue>();

        /// <summary>
        /// Gets the equality conditions, joined by AND.
        /// </summary>
        public ICollection<SqlColumnValue> Where { get; } = new List<SqlColumnValue>();

        /// <summary>
        /// Builds the command; the caller sets its connection and transaction.
        /// </summary>
        /// <param name="provider">The database provider factory.</param>
        /// <returns>The UPDATE command.</returns>
        public DbCommand Build(DbProviderFactory provider)
        {
            ValidationHelper.IsNotNull(provider, nameof(provider));
            if (this.Values.Count == 0 || this.Where.Count == 0)
            {
                throw new InvalidOperationException("An UPDATE needs at least one value and one condition.");
            }

            var command = provider.CreateCommand();
            var values = this.Values.Select(value => "[" + value.ColumnName + "] = " + value.AddParameter(provider, command)).ToList();
            var conditions = this.Where.Select(value => "[" + value.ColumnName + "] = " + value.AddParameter(provider, command)).ToList();
            command.CommandText = "UPDATE [" + this.tableName + "] SET " + string.Join(", ", values) + " WHERE " + string.Join(" AND ", conditions);

            return command;
        }
    }
}
