namespace FendaVia.Em2s
{
    /// <summary>
    /// Run-time contract checks that replace the Code Contracts methods, which do not run on .NET.
    /// </summary>
    public static class ContractReboot
    {
        /// <summary>
        /// Throws a new <typeparamref name="TException"/> (with <paramref name="message"/> when
        /// one is given) when <paramref name="condition"/> is false.
        /// </summary>
        public static void Requires<TException>(bool condition, string message = null) where TException : Exception
        {
            if (condition)
            {
                return;
            }

            // The (message, innerException) constructor sets the message on every standard
            // exception, including those whose single-string constructor takes a parameter name.
            var withMessage = message == null ? null : typeof(TException).GetConstructor(new[] { typeof(string), typeof(Exception) });
            throw (TException)(withMessage != null
                ? withMessage.Invoke(new object[] { message, null })
                : message != null ? Activator.CreateInstance(typeof(TException), message) : Activator.CreateInstance(typeof(TException)));
        }

        /// <summary>
        /// Returns whether <paramref name="predicate"/> holds for every item of <paramref name="collection"/>.
        /// </summary>
        public static bool ForAll<T>(IEnumerable<T> collection, Predicate<T> predicate)
        {
            ValidationHelper.IsNotNull(collection, nameof(collection));
            ValidationHelper.IsNotNull(predicate, nameof(predicate));

            return collection.All(item => predicate(item));
        }
    }
}
