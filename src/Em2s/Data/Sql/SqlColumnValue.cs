using System.Data;
using System.Data.Common;
using System.Globalization;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// A column, its database type and its value, for the insert, update and delete command builders.
    /// </summary>
    public sealed class SqlColumnValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlColumnValue"/> class.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <param name="type">The database type of the value.</param>
        /// <param name="value">The value; null is stored as NULL.</param>
        public SqlColumnValue(string columnName, DbType type, object value)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(columnName, nameof(columnName));

            this.ColumnName = columnName;
            this.Type = type;
            this.Value = value ?? DBNull.Value;
        }

        internal string ColumnName { get; }

        internal DbType Type { get; }

        internal object Value { get; }

        /// <summary>
        /// Adds this value to the command as the next parameter (@p0, @p1, ...) and returns the parameter name.
        /// </summary>
        internal string AddParameter(DbProviderFactory provider, DbCommand command)
        {
            var parameter = provider.CreateParameter();
            parameter.ParameterName = "@p" + command.Parameters.Count.ToString(CultureInfo.InvariantCulture);
            parameter.DbType = this.Type;
            parameter.Value = this.Value;
            command.Parameters.Add(parameter);

            return parameter.ParameterName;
        }
    }
}
