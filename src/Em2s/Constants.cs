namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides the constants shared by the Em2s modules.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The XML namespace of the Em2s model data contracts.
        /// </summary>
        public const string ModelNamespace = "http://schemas.vendor.example/em2s/1.0.0";
    }
}
