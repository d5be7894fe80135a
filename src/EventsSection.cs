using System.Configuration;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Implements the configuration section that allows configuring the events module.
    /// </summary>
    internal sealed class EventsSection : ConfigurationSection
    {
        #region Fields

        private static readonly object currentLock = new object();
        private const string SectionName = "fendaVia.em2s.events";
        private const string ComputeManagerElementName = "computeManager";
        private static EventsSection current;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventsSection" /> class.
        /// </summary>
        public EventsSection() {}

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current <see cref="EventsSection" />.
        /// </summary>
        /// <value>
        /// The current <see cref="EventsSection" />.
        /// </value>
        public static EventsSection Current
        {
            get
            {
                if (current == null)
                {
                    lock (currentLock)
                    {
                        if (current == null)
                        {
                            current = ConfigurationSettingsHelper.GetSection<EventsSection>(SectionName);
                        }
                    }
                }

                return current;
            }
        }

        /// <summary>
        /// Gets the <see cref="EventComputeManagerElement" />.
        /// </summary>
        [ConfigurationProperty(ComputeManagerElementName)]
        public EventComputeManagerElement ComputeManager
        {
            // Loaded once on first access with double-checked locking, so every later caller
            // shares one instance. The section is read under the name in SectionName, and whatever
            // the helper returns is cached, so a changed configuration file is not reread.
            get { return ((EventComputeManagerElement) (base[ComputeManagerElementName])); }
        }

        #endregion
    }
}
