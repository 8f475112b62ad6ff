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
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "DorriRix.db3");
        }
    }
}
