namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides parallelism helpers.
    /// </summary>
    public static class ParallelHelper
    {
        /// <summary>
        /// Returns the default maximum degree of parallelism: the processor count.
        /// </summary>
        public static int GetDefaultMaxDegreeOfParallelism()
        {
            return Environment.ProcessorCount;
        }
    }
}
