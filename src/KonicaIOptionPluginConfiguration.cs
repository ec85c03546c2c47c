/*
 * Supplies two integer connection timeouts from a configuration section. Absent attributes fall
 * back to their declared defaults. Each accessor reads and writes through the base indexer by
 * attribute name, so that key must match the ConfigurationProperty name.
 */
using System.Configuration;

namespace QuaveVio.DeviceManagement.Plugins.Konica
{
    /// <summary>
    /// Konica Minolta Configuration Section
    /// </summary>
    public class KonicaIOptionPluginConfiguration : ConfigurationSection
    {
        #region << Public Members >>

        /// <summary>
        /// Connection timeout for the DCP
        /// </summary>
        [ConfigurationProperty("ServerTimeout", DefaultValue = 120, IsKey = false, IsRequired = false)]
        public int ServerTimeout
        {
            // If the attribute is missing, the indexer returns the default of 120.
            get => (int)this["ServerTimeout"];
            set => this["ServerTimeout"] = value;
        }

        /// <summary>
        /// Connection timeout for the Job Notify function
        /// </summary>
        [ConfigurationProperty("JobNotifyServerTimeout", DefaultValue = 300, IsKey = false, IsRequired = false)]
        public int JobNotifyServerTimeout
        {
            // If the attribute is missing, the indexer returns the default of 300.
            get => (int)this["JobNotifyServerTimeout"];
            set => this["JobNotifyServerTimeout"] = value;
        }       

        #endregion
    }
}
