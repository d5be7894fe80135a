namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides argument guard clauses; each throws an argument exception naming the parameter when its check fails.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> when <paramref name="value"/> is <c>null</c>.
        /// </summary>
        public static void IsNotNull<T>(T value, string parameterName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        /// <summary>
        /// Throws when the sequence is <c>null</c> or holds a <c>null</c> item.
        /// </summary>
        public static void AllItemsAreNotNull<T>(IEnumerable<T> items, string parameterName = null)
        {
            IsNotNull(items, parameterName);
            if (items.Any(item => item == null))
            {
                throw new ArgumentException("The collection contains a null item.", parameterName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> when the two values are equal.
        /// </summary>
        public static void AreNotEqual<T>(T first, T second, string parameterName = null)
        {
            if (EqualityComparer<T>.Default.Equals(first, second))
            {
                throw new ArgumentException($"The values must differ ({first}).", parameterName);
            }
        }

        /// <summary>
        /// Throws when the string is <c>null</c>, empty or only white space.
        /// </summary>
        public static void IsNotNullOrWhiteSpace(string value, string parameterName)
        {
            IsNotNull(value, parameterName);
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("The value must not be empty or white space.", parameterName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> when the condition is false.
        /// </summary>
        public static void IsTrue(bool condition, string parameterName)
        {
            if (!condition)
            {
                throw new ArgumentException("The condition is not met.", parameterName);
            }
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is not between <paramref name="minimum"/> and <paramref name="maximum"/> (inclusive).
        /// </summary>
        public static void IsBetween<T>(T value, T minimum, T maximum, string parameterName = null) where T : IComparable<T>
        {
            if (value.CompareTo(minimum) < 0 || value.CompareTo(maximum) > 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, $"The value must be between {minimum} and {maximum}.");
            }
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is less than <paramref name="minimum"/>.
        /// </summary>
        public static void IsGreaterOrEqualThan<T>(T value, T minimum, string parameterName = null) where T : IComparable<T>
        {
            if (value.CompareTo(minimum) < 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, $"The value must be greater than or equal to {minimum}.");
            }
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is not greater than <paramref name="lowerBound"/>.
        /// </summary>
        public static void IsGreaterThan<T>(T value, T lowerBound, string parameterName = null) where T : IComparable<T>
        {
            if (value.CompareTo(lowerBound) <= 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, $"The value must be greater than {lowerBound}.");
            }
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is greater than <paramref name="maximum"/>.
        /// </summary>
        public static void IsLessOrEqualThan<T>(T value, T maximum, string parameterName = null) where T : IComparable<T>
        {
            if (value.CompareTo(maximum) > 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, $"The value must be less than or equal to {maximum}.");
            }
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is not a declared member of its enumeration.
        /// </summary>
        public static void IsDefined<TEnum>(TEnum value, string parameterName) where TEnum : struct, Enum
        {
            if (!Enum.IsDefined(value))
            {
                throw new ArgumentOutOfRangeException(parameterName, value, $"The value is not a member of {typeof(TEnum).Name}.");
            }
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is not <c>null</c> and not a declared member of its enumeration.
        /// </summary>
        public static void IsDefined<TEnum>(TEnum? value, string parameterName) where TEnum : struct, Enum
        {
            if (value.HasValue)
            {
                IsDefined(value.Value, parameterName);
            }
        }

        /// <summary>
        /// Throws unless <paramref name="value"/> is a UTC date/time.
        /// </summary>
        public static void IsUtcDateTime(DateTime value, string parameterName)
        {
            if (value.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("The date/time must be UTC.", parameterName);
            }
        }

        /// <summary>
        /// Throws unless <paramref name="value"/> is <c>null</c> or a UTC date/time.
        /// </summary>
        public static void IsUtcDateTime(DateTime? value, string parameterName)
        {
            if (value.HasValue)
            {
                IsUtcDateTime(value.Value, parameterName);
            }
        }

        /// <summary>
        /// Throws when <paramref name="value"/> has a sub-second part.
        /// </summary>
        public static void HasNoMillisecond(DateTime value, string parameterName)
        {
            if (value.Ticks % TimeSpan.TicksPerSecond != 0)
            {
                throw new ArgumentException("The date/time must be in whole seconds.", parameterName);
            }
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is not <c>null</c> and has a sub-second part.
        /// </summary>
        public static void HasNoMillisecond(DateTime? value, string parameterName)
        {
            if (value.HasValue)
            {
                HasNoMillisecond(value.Value, parameterName);
            }
        }

        /// <summary>
        /// Throws when <paramref name="value"/> has a sub-second part.
        /// </summary>
        public static void HasNoMillisecond(TimeSpan value, string parameterName)
        {
            if (value.Ticks % TimeSpan.TicksPerSecond != 0)
            {
                throw new ArgumentException("The duration must be in whole seconds.", parameterName);
            }
        }

        /// <summary>
        /// Throws when <paramref name="id"/> is <see cref="Guid.Empty"/>.
        /// </summary>
        public static void IsValidId(Guid id, string parameterName)
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException("The identifier must not be empty.", parameterName);
            }
        }

        /// <summary>
        /// Throws unless <paramref name="id"/> is greater than zero.
        /// </summary>
        public static void IsValidId(int id, string parameterName)
        {
            if (id <= 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, id, "The identifier must be greater than zero.");
            }
        }

        /// <summary>
        /// Throws unless <paramref name="id"/> is <c>null</c> or greater than zero.
        /// </summary>
        public static void IsValidId(int? id, string parameterName)
        {
            if (id.HasValue)
            {
                IsValidId(id.Value, parameterName);
            }
        }
    }
}
