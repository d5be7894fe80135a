using System.Configuration;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Reads sections of the application configuration file.
    /// </summary>
    public static class ConfigurationSettingsHelper
    {
        /// <summary>
        /// Returns the configuration section <paramref name="sectionName"/>, or a new default
        /// instance when the configuration does not hold it (never <c>null</c>).
        /// </summary>
        public static T GetSection<T>(string sectionName) where T : ConfigurationSection, new()
        {
            ValidationHelper.IsNotNullOrWhiteSpace(sectionName, nameof(sectionName));

            return ConfigurationManager.GetSection(sectionName) as T ?? new T();
        }
    }
}
