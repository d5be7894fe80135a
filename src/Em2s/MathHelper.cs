namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides mathematical helpers.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// Rounds <paramref name="value"/> down to <paramref name="decimals"/> decimal places.
        /// </summary>
        public static decimal Floor(decimal value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.ToNegativeInfinity);
        }
    }
}
