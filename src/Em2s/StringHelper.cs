using System.Globalization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides culture-explicit string helpers.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Formats the arguments with the current culture.
        /// </summary>
        public static string FormatCurrentCulture(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// Formats the arguments with the current UI culture.
        /// </summary>
        public static string FormatCurrentUICulture(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentUICulture, format, args);
        }

        /// <summary>
        /// Formats the arguments with the invariant culture.
        /// </summary>
        public static string FormatInvariantCulture(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Returns <paramref name="value"/> with its first letter in lower case ("DefinitionId" gives "definitionId").
        /// </summary>
        public static string ToLowerFirstLetter(string value)
        {
            return string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value.Substring(1);
        }

        /// <summary>
        /// Returns the text of <paramref name="value"/> in the current culture, or "null" when it has no value.
        /// </summary>
        public static string ToString(double? value)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.CurrentCulture) : "null";
        }
    }
}
