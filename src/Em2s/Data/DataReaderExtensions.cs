using System;
using System.Data.Common;

namespace FendaVia.Em2s.Data
{
    /// <summary>
    /// Extension methods on <see cref="DbDataReader"/>.
    /// </summary>
    public static class DataReaderExtensions
    {
        /// <summary>
        /// Gets the date and time of a column, or <see langword="null"/> when it holds DBNull.
        /// </summary>
        public static DateTime? GetDateTimeNull(this DbDataReader reader, int ordinal)
        {
            ValidationHelper.IsNotNull(reader, nameof(reader));

            if (reader.IsDBNull(ordinal))
                return null;

            return reader.GetDateTime(ordinal);
        }
    }
}
