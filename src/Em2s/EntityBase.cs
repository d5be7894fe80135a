namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents an entity of the Em2s model.
    /// </summary>
    public abstract class EntityBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntityBase"/> class.
        /// </summary>
        protected EntityBase(Guid id, string name, string mnemonic)
        {
            this.Id = id;
            this.Name = name;
            this.Mnemonic = mnemonic;
        }

        /// <summary>
        /// Gets the entity identifier.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Gets the entity name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the entity short code.
        /// </summary>
        public string Mnemonic { get; }
    }
}
