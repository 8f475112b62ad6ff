using DorriRix;
using DorriRix.Helpers;
using DorriRix.Models;
using DorriRix.Services;
using DorriRix.Tools;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorriRix.Tests
{
    /// <summary>
    /// The MFA server stand-in on a free loopback port, and a fresh phone for the tests: its own
    /// local application-data folder, an empty database, the app started through the phone stand-in.
    /// </summary>
    public static class Harness
    {
        [ModuleInitializer]
        public static void NewPhoneFolder()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "dorririx-tests-" + Guid.NewGuid()));
        }

        public static readonly string ServerAddress = FreeLoopbackAddress();

        public static readonly MfaServer.Server Server = StartServer();

        static string FreeLoopbackAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        static MfaServer.Server StartServer()
        {
            var server = new MfaServer.Server(ServerAddress);
            server.Start();
            return server;
        }

        /// <summary>A phone as new: empty database, English, no popup or request open.</summary>
        public static void Fresh()
        {
            SettingsHelper.Language = "en";
            TempClass.isActiveNotification = false;
            PopupNavigation.Instance.PopAllAsync().Wait();
            foreach (Profile profile in App.Database.GetProfileAsync().Result)
                App.Database.DeleteProfileAsync(profile).Wait();
            foreach (Notification notification in App.Database.GetNotificationsAsync().Result)
                App.Database.DeleteNotificationByRefCodeAsync(notification.RefCode).Wait();
        }

        public static Phone.Phone StartPhone()
        {
            var phone = new Phone.Phone();
            phone.Start(ServerAddress);
            return phone;
        }

        /// <summary>Points the app's SOAP clients at a loopback port where nothing listens, or back at the server stand-in.</summary>
        public static void ServerReachable(bool reachable)
        {
            ServiceHelper.endpointAddress = new EndpointAddress(reachable ? ServerAddress : FreeLoopbackAddress());
        }

        /// <summary>Saves a profile as AddPopupThree does: encrypted, with its name and password.</summary>
        public static void SaveProfile(string name, string profileId, string password = null, string timeStep = "30")
        {
            var profile = new Profile
            {
                ProfileName = name, ProfileId = profileId, ProfilePass = password, CredentialToken = "T-" + profileId, NameSurname = "Test User",
                SecretKey = "3132333435363738393031323334353637383930", OtpDigit = "6", TimeStep = timeStep,
                LogoPath = "http://127.0.0.1/logo.png", NotifServiceAddress = ServerAddress, NotifServiceAddress2 = "", PassReq = "0"
            };
            profile.ProfileInfoEncrypt();
            App.Database.SaveProfileAsync(profile).Wait();
        }

        /// <summary>Carries out the commands in turn; returns all that the phone printed.</summary>
        public static string Run(this Phone.Phone phone, params string[] commands)
        {
            return string.Concat(commands.Select(phone.Do));
        }

        /// <summary>Repeats the screen until it holds text (async work may still be under way).</summary>
        public static string WaitFor(this Phone.Phone phone, string text, int ms = 10000)
        {
            string screen = phone.Do("");
            for (int waited = 0; !screen.Contains(text) && waited < ms; waited += 200)
            {
                Thread.Sleep(200);
                screen += phone.Do("");
            }
            Assert.Contains(text, screen);
            return screen;
        }
    }
}
