using System.Linq.Expressions;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents a text resolved in the current UI culture, from a resource or a fixed string.
    /// </summary>
    public sealed class LocalizableString
    {
        private readonly Func<string> getValue;

        private LocalizableString(Func<string> getValue)
        {
            this.getValue = getValue;
        }

        /// <summary>
        /// Gets the text in the current UI culture.
        /// </summary>
        public string Value
        {
            get { return this.getValue(); }
        }

        /// <summary>
        /// Creates a text read from a resource through <paramref name="resourceAccessor"/> each time it is used.
        /// </summary>
        public static LocalizableString FromResource(Expression<Func<string>> resourceAccessor)
        {
            ValidationHelper.IsNotNull(resourceAccessor, nameof(resourceAccessor));

            return new LocalizableString(resourceAccessor.Compile());
        }

        /// <summary>
        /// Creates a fixed, non-localized text.
        /// </summary>
        public static LocalizableString FromString(string value)
        {
            return new LocalizableString(() => value);
        }

        /// <summary>
        /// Returns the text of <paramref name="value"/> (<c>null</c> stays <c>null</c>).
        /// </summary>
        public static implicit operator string(LocalizableString value)
        {
            return value?.Value;
        }

        /// <summary>
        /// Returns <see cref="Value"/>.
        /// </summary>
        public override string ToString()
        {
            return this.Value;
        }
    }
}
