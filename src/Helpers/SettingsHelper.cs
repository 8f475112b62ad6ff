using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace DorriRix.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class SettingsHelper
    {
        /// <summary>
        /// Resolved on each access from CrossSettings, so every read and write goes to the platform
        /// store.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Setting Constants

        private const string LanguageKey = "language";
        /// <summary>
        /// An unset language reads back as an empty string, meaning no saved choice.
        /// </summary>
        private static readonly string SettingsDefault = string.Empty;

        #endregion

        public static string Language
        {
            get { return AppSettings.GetValueOrDefault(LanguageKey, SettingsDefault); }
            // Written straight to the platform store.
            set { AppSettings.AddOrUpdateValue(LanguageKey, value); }
        }

    }
}
