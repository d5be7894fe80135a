using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Encapsulates the data associated to a specific <see cref="GeneratedEventDataSource.Entity" />.
    /// </summary>
    public sealed class GeneratedEventDataSource : ReadOnlyCollection<EventData>
    {
        #region Fields

        private readonly EventDefinition definition;
        private readonly EntityBase entity;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneratedEventDataSource" /> class.
        /// </summary>
        /// <param name="definition">The event definition.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="data">The data.</param>
        public GeneratedEventDataSource(EventDefinition definition, EntityBase entity, IEnumerable<EventData> data) : base(data.ToArray())
        {
            // The base constructor has already called data.ToArray before these checks run, so a
            // null data argument fails inside base, not in this validation.
            ValidationHelper.IsNotNull(definition, "definition");
            ValidationHelper.IsNotNull(entity, "entity");
            ValidationHelper.AllItemsAreNotNull(data, "data");

            this.definition = definition;
            this.entity = entity;
        }

        #region Properties

        /// <summary>
        /// Gets the event definition.
        /// </summary>
        /// <value>
        /// The event definition.
        /// </value>
        public EventDefinition Definition
        {
            get { return definition; }
        }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        /// <value>
        /// The entity.
        /// </value>
        public EntityBase Entity
        {
            get { return entity; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The result reads like "[ENT1].[Outliers]", showing the entity mnemonic and then the
            // definition name.
            return StringHelper.FormatCurrentCulture("[{0}].[{1}]", Entity.Mnemonic, Definition.Name);
        }

        #endregion
    }
}
