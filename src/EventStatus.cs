using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents the status of an <see cref="Event" />.
    /// </summary>
    [DataContract(Namespace = Constants.ModelNamespace)]
    public sealed class EventStatus
    {
        #region Fields

        private static readonly IList<EventStatus> registeredStatus = new List<EventStatus>();
        [DataMember(Name = DataContractConstants.Id)]
        private readonly byte id;
        private readonly LocalizableString name;
        /// <summary>
        /// This must stay declared after registeredStatus. Static fields initialise in textual
        /// order, so moving it above would make Register run against a list that is still null.
        /// </summary>
        private static readonly EventStatus @new = Register(1, LocalizableString.FromResource(() => EventsUIResources.EventStatusNew));

        #endregion

        #region Constructors

        private EventStatus(byte id, LocalizableString name)
        {
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");

            this.id = id;
            this.name = name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the new status.
        /// </summary>
        /// <value>
        /// The new status.
        /// </value>
        public static EventStatus New
        {
            get { return EventStatus.@new; }
        }
        /// <summary>
        /// Gets the name of the event status.
        /// </summary>
        /// <value>
        /// The name of the event status.
        /// </value>
        public LocalizableString Name
        {
            get { return name; }
        }
        /// <summary>
        /// Gets the status identifier.
        /// </summary>
        /// <value>
        /// The status identifier.
        /// </value>
        public byte Id
        {
            get { return id; }
        }
        [DataMember(Name = DataContractConstants.Name)]
        internal string SerializedName
        {
            get { return name.Value; }
            // The setter exists only so the data contract serializer will accept the member. It
            // throws to make the name one-way: it is written out but never read back.
            private set { throw new NotSupportedException(EventsResources.EventStatusSerializedNameNotSupported); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registers the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <returns>An <see cref="EventStatus" />.</returns>
        public static EventStatus Register(byte id, LocalizableString name)
        {
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsNotNull(name, "name");

            lock (registeredStatus)
            {
                // Ids must be unique across the whole process. A second Register with the same id
                // throws rather than replacing the first, so each status can be registered only
                // once per AppDomain.
                if (registeredStatus.Any(s => s.Id == id))
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EventStatusAlreadyRegistered, id));
                }

                var status = new EventStatus(id, name);
                registeredStatus.Add(status);

                return status;
            }
        }

        /// <summary>
        /// Gets event status from identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>An <see cref="EventStatus" />.</returns>
        public static EventStatus FromId(int id)
        {
            ValidationHelper.IsValidId(id, "id");
            var status = TryFromId(id);

            if (status == null)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EventStatusNotFound, id));
            }

            return status;
        }

        /// <summary>
        /// Gets event status from identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>An <see cref="EventStatus" />.</returns>
        public static EventStatus TryFromId(int id)
        {
            ValidationHelper.IsValidId(id, "id");
            lock (registeredStatus)
            {
                // SingleOrDefault returns null when no status has this id. Register's duplicate
                // check keeps the match unique, so it never throws for having more than one.
                return registeredStatus.SingleOrDefault(s => s.Id == id);
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Deserializing an EventStatus always throws. Instances are meant to come only from
        /// Register, so callers that read a status id should resolve it with FromId instead.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            throw new NotSupportedException(StringHelper.FormatCurrentCulture(EventsResources.DeserializationTypeNotSupported, GetType().Name));
        }

        #endregion
    }
}
