using System.ComponentModel;
using System.Configuration;

namespace Server.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
            SettingsSaving += Settings_saving;
        }

        /// <summary>
        /// Mono writes a value still taken from its default as an empty value, and an empty string
        /// read back replaces a non-empty default such as the baud rate. Assigning every value to
        /// itself makes the provider write the value in use.
        /// </summary>
        private void Settings_saving(object sender, CancelEventArgs e)
        {
            foreach (SettingsPropertyValue value in PropertyValues)
            {
                value.PropertyValue = value.PropertyValue;
            }
        }
    }
}
