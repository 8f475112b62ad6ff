using DorriRix.Helpers;
using DorriRix.Models;
using Plugin.Multilingual;
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace DorriRix
{
    public class App : Application
    {
        public static ProfileDatabase Database { get; } = new ProfileDatabase(DatabasePath());

        public static IProfileSoapService ProfileSoapService { get; set; }

        public static IMobileProfileSoap MobileProfileSoap { get; set; }

        public static INotificationSoapService NotificationSoap { get; set; }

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

        public static void SendNotificationToken()
        {
        }

        static string DatabasePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DorriRix.db3");
        }
    }
}
