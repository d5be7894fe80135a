namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides the data member names shared by the Em2s data contracts.
    /// </summary>
    public static class DataContractConstants
    {
        /// <summary>
        /// The data member name of an identifier.
        /// </summary>
        public const string Id = "Id";

        /// <summary>
        /// The data member name of a name.
        /// </summary>
        public const string Name = "Name";
    }
}
