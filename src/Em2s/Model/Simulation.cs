namespace FendaVia.Em2s.Model
{
    /// <summary>
    /// A simulation of the model, at one configuration version.
    /// </summary>
    public sealed class Simulation
    {
        private readonly int versionId;

        /// <summary>
        /// Initializes a new instance of the <see cref="Simulation"/> class.
        /// </summary>
        /// <param name="versionId">The configuration version id (greater than 0).</param>
        public Simulation(int versionId)
        {
            ValidationHelper.IsValidId(versionId, nameof(versionId));
            this.versionId = versionId;
        }

        /// <summary>
        /// Gets the configuration version id.
        /// </summary>
        public int VersionId
        {
            get { return versionId; }
        }
    }
}
