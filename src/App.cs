using DorriRix.Helpers;
using DorriRix.Models;
using Plugin.Multilingual;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace DorriRix
{
    public class App : Application
    {
        public static ProfileDatabase Database { get; } = new ProfileDatabase(DatabasePath());

        public static IProfileSoapService ProfileSoapService { get; set; } = new Services.ProfileSoapService();

        public static IMobileProfileSoap MobileProfileSoap { get; set; } = new Services.MobileProfileSoap();

        public static INotificationSoapService NotificationSoap { get; set; } = new Services.NotificationSoapService();

        /// <summary>The phone's push token, set by the platform.</summary>
        public static string NotificationToken { get; set; }

        public App()
        {
            // The saved language applies from the start, as LanguagePopup sets it.
            CrossMultilingual.Current.CurrentCultureInfo = string.IsNullOrEmpty(SettingsHelper.Language)
                ? CrossMultilingual.Current.CurrentCultureInfo
                : new CultureInfo(SettingsHelper.Language);
            MainPage = new NavigationPage(new MainPage());
        }

        /// <summary>
        /// Registers the push token with the notification service of each stored profile, with the
        /// list of all their IDs. A failed send is left for the next profile added.
        /// </summary>
        public static async void SendNotificationToken()
        {
            try
            {
                List<string> profileIDs = await Database.GetProfileIDListAsync();
                foreach (string profileID in profileIDs)
                    await NotificationSoap.SetNotificationTokensAsync(profileID, string.Join(",", profileIDs), NotificationToken, Device.RuntimePlatform);
            }
            catch (Exception)
            {
            }
        }

        static string DatabasePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DorriRix.db3");
        }
    }
}
