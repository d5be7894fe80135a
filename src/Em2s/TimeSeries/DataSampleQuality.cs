namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The quality of a data sample.
    /// </summary>
    public enum DataSampleQuality
    {
        /// <summary>A valid value.</summary>
        Ok,

        /// <summary>No value is known.</summary>
        Missing
    }
}
