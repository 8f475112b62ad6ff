using DorriRix.Models;
using OtpNet;
using System;
using System.Linq;
using Xunit;

namespace DorriRix.Tests
{
    /// <summary>What a user does with the app, through the phone stand-in against the server stand-in.</summary>
    public class UserFlowTests
    {
        /// <summary>
        /// Request fields that follow profileId and reference in every push command; the
        /// notification popup shows username as its User line.
        /// </summary>
        const string Request = "serviceType=VPN clientIP=10.0.0.5 requestIP=192.0.2.1 username=ayse applicationName=Portal";

        /// <summary>
        /// Server.Log keeps lines from every earlier test in the run, so each check names a
        /// reference or call that only one test uses.
        /// </summary>
        static void AssertLogged(string line) => Assert.Contains(line, Harness.Server.Log);

        [Fact]
        public void BadgeCountsRequestsYoungerThanAMinuteAndDropsOlder()
        {
            Harness.Fresh();
            Harness.SaveProfile("Work", "1001");
            // Dates are saved as day.month.year text: NEW now and OLD two minutes back, on either
            // side of the one-minute limit.
            App.Database.SaveNotificationAsync(new Notification { RefCode = "NEW", ProfileName = "Work", Date = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") }).Wait();
            App.Database.SaveNotificationAsync(new Notification { RefCode = "OLD", ProfileName = "Work", Date = DateTime.Now.AddMinutes(-2).ToString("dd.MM.yyyy HH:mm:ss") }).Wait();

            Assert.Contains("badge 1", Harness.StartPhone().Do(""));
            Assert.Null(App.Database.GetNotificationAsync("OLD").Result);
        }

        [Fact]
        public void AddsProfileWithDownloadPasswordAfterAWrongOne()
        {
            Harness.Fresh();
            var phone = Harness.StartPhone();

            string screen = phone.Run("tap 5", "type 1 1002", "type 2 S1002", "tap 3", "type 1 nope", "tap 2");
            Assert.Contains("alert: Alert: The download password is wrong.", screen);

            Harness.ServerReachable(false);
            // With nothing listening at the SOAP endpoint, the ID step fails with an alert and
            // must leave no popup behind.
            screen = phone.Run("tap 5", "type 1 1002", "type 2 S1002", "tap 3");
            Assert.Contains("alert: Alert: The profile could not be downloaded.", screen);
            Assert.DoesNotContain("popup", phone.Do(""));
            Harness.ServerReachable(true);
            phone.Run("tap 5", "type 1 1002", "type 2 S1002", "tap 3");
            // Here the ID step reached the server; only the download with the password fails, and
            // that path too must close its popup.
            Harness.ServerReachable(false);
            Assert.Contains("alert: Alert: The profile could not be downloaded.", phone.Run("type 1 down2", "tap 2"));
            Assert.DoesNotContain("popup", phone.Do(""));
            Harness.ServerReachable(true);

            screen = phone.Run("tap 5", "type 1 1002", "type 2 S1002", "tap 3", "type 1 down2", "tap 2", "type 1 Bank", "tap 2");
            // The saved profile appears as the main page's first row, element 4; carriage returns
            // are dropped so the check holds on any line ending.
            Assert.Contains("[4] row\n    Bank", screen.Replace("\r", ""));
            Profile stored = App.Database.GetProfileByNameAsync("Bank").Result;
            Assert.NotEqual("Mehmet Demir", stored.NameSurname);
            // The database holds the profile encrypted, so its name reads differently until
            // ProfileInfoDecrypt.
            stored.ProfileInfoDecrypt();
            Assert.Equal("Mehmet Demir", stored.NameSurname);
            // Saving the profile also registers the phone's push token with the server for that
            // profile.
            AssertLogged("SetNotificationTokens 1002 [1002] Android: token phone-push-token kept");
        }

        [Fact]
        public void ProfileWithPassReqNeedsMatchingPasswordOfSixDigits()
        {
            Harness.Fresh();
            var phone = Harness.StartPhone();

            // Five digits are refused before the two password entries are compared.
            string screen = phone.Run("tap 5", "type 1 1003", "type 2 S1003", "tap 3", "type 1 Office", "type 2 12345", "type 3 12345", "tap 4");
            Assert.Contains("alert: Alert: The password must have at least 6 digits.", screen);
            screen = phone.Run("type 2 123456", "type 3 654321", "tap 4");
            Assert.Contains("alert: Alert: The passwords do not match.", screen);

            // After saving, the second tap 4 falls on the new row, and a profile with a password
            // opens behind a PasswordPopup.
            screen = phone.Run("type 3 123456", "tap 4", "tap 4");
            Assert.Contains("== popup PasswordPopup", screen);
            Assert.Equal("123456", App.Database.GetProfileByNameAsync("Office").Result.ProfilePass);
        }

        [Fact]
        public void AddsProfileByQrCodeAndRefusesOtherText()
        {
            Harness.Fresh();
            var phone = Harness.StartPhone();

            // Text not in the profile form is refused; x|profileId|stampId fills in the IDs and,
            // for a profile without download password, goes straight to naming in AddPopupThree.
            Assert.Contains("alert: Alert: The QR code is not valid.", phone.Run("tap 3", "scan not a profile"));
            string screen = phone.Run("tap 3", "scan x|1001|S1001");
            Assert.Contains("== popup AddPopupThree", screen);
            Assert.Contains("[4] row\n    Scanned", phone.Run("type 1 Scanned", "tap 2").Replace("\r", ""));
        }

        [Fact]
        public void ShowsTheProfilesCodeAfterItsPassword()
        {
            Harness.Fresh();
            Harness.SaveProfile("Work", "1001", "123456");
            var phone = Harness.StartPhone();

            Assert.Contains("alert: Alert: The password is wrong.", phone.Run("tap 4", "type 1 111111", "tap 2"));
            string screen = phone.Run("tap 4", "type 1 123456", "tap 2");

            Assert.Contains("== ProfilePage \"Profile\"", screen);
            Assert.Contains("Dear Test User", screen);
            Assert.Contains("seconds left", screen);
            var totp = new Totp(Convert.FromHexString("3132333435363738393031323334353637383930"), step: 30);
            // The code is the last six-digit line printed, from the newest screen; the previous
            // period's code is also accepted in case a 30-second boundary passed between printing
            // and checking.
            string code = screen.Replace("\r", "").Split('\n').Reverse().First(l => l.Length == 6 && l.All(char.IsDigit));
            Assert.Contains(code, new[] { totp.ComputeTotp(), totp.ComputeTotp(DateTime.UtcNow.AddSeconds(-30)) });

            // Shown again after two periods behind the settings page: the code is the current one.
            Harness.SaveProfile("Fast", "1002", timeStep: "2");
            screen = phone.Run("back", "tap 6", "tap 1", "wait 4500", "back");
            // With a 2-second step, 4500 ms spans more than two periods, so a code still shown
            // from before the wait would match neither accepted value.
            var fast = new Totp(Convert.FromHexString("3132333435363738393031323334353637383930"), step: 2);
            code = screen.Replace("\r", "").Split('\n').Reverse().First(l => l.Length == 6 && l.All(char.IsDigit));
            Assert.Contains(code, new[] { fast.ComputeTotp(), fast.ComputeTotp(DateTime.UtcNow.AddSeconds(-2)) });
        }

        [Fact]
        public void ApprovesWebLoginByQrCode()
        {
            Harness.Fresh();
            Harness.SaveProfile("Work", "1001");
            var phone = Harness.StartPhone();

            // A two-field QR code carries a web login reference; with one profile saved, the
            // approval goes out for 1001.
            phone.Run("tap 5", "scan x|WEB-5");

            AssertLogged("SetNotificationStatus 1001 WEB-5: accepted");
        }

        [Fact]
        public void SetsAndRemovesPasswordAndDeletesProfileAfterYes()
        {
            Harness.Fresh();
            Harness.SaveProfile("Work", "1001");
            var phone = Harness.StartPhone();

            // The two entries differ in the last digit, so nothing is saved until the second one
            // is retyped.
            string screen = phone.Run("tap 4", "tap 1", "tap 2", "type 1 123456", "type 2 123457", "tap 3");
            Assert.Contains("alert: Alert: The passwords do not match.", screen);
            Assert.Contains("alert: Alert: The password was saved.", phone.Run("type 2 123456", "tap 3"));

            // The profile is opened with its password, which is then removed after a yes; the next
            // tap 4 opens ProfilePage with no prompt.
            screen = phone.Run("tap 4", "type 1 123456", "tap 2", "tap 1", "tap 3", "yes");
            Assert.Contains("alert: Alert: The password was removed.", screen);
            Assert.Contains("== ProfilePage", phone.Run("tap 4"));

            Assert.Contains("== SettingsPage", phone.Run("tap 1", "tap 1", "no"));
            Assert.NotNull(App.Database.GetProfileByNameAsync("Work").Result);
            Harness.ServerReachable(false);
            // While the server cannot be reached, deleting fails with an alert and the profile
            // stays in the database; once reachable, the profile is logged out and deleted.
            Assert.Contains("The profile could not be deleted.", phone.Run("tap 1", "yes"));
            Assert.NotNull(App.Database.GetProfileByNameAsync("Work").Result);
            Harness.ServerReachable(true);
            phone.Run("tap 1", "yes");
            Assert.DoesNotContain("row", phone.Do(""));
            AssertLogged("MobileProfileLogout 1001: logged out");
        }

        [Fact]
        public void AnswersRequestWhileTheAppIsOpen()
        {
            Harness.Fresh();
            Harness.SaveProfile("Work", "1001");
            var phone = Harness.StartPhone();

            // A push of kind show opens the request popup at once; there tap 3 accepts and tap 2
            // rejects.
            string screen = phone.Do("push show profileId=1001 reference=R-71 " + Request);
            Assert.Contains("== popup NotificationScreen", screen);
            Assert.Contains("Reference: R-71", screen);
            Assert.Contains("User: ayse", screen);
            phone.Do("tap 3");
            AssertLogged("SetNotificationStatus 1001 R-71: accepted");

            phone.Run("push show profileId=1001 reference=R-72 " + Request, "tap 2");
            AssertLogged("SetNotificationStatus 1001 R-72: rejected");

            phone.Run("push show profileId=1001 reference=R-73 " + Request, "tap 1");
            // Tap 1 closes the popup without answering: nothing reaches the server and the request
            // stays in the database.
            Assert.DoesNotContain(Harness.Server.Log, l => l.Contains("R-73"));
            Assert.NotNull(App.Database.GetNotificationAsync("R-73").Result);
        }

        [Fact]
        public void ListsPendingRequestsAndAnswersFromTheList()
        {
            Harness.Fresh();
            Harness.SaveProfile("Work", "1001");
            var phone = Harness.StartPhone();

            // A push of kind save only stores the request, which the badge counts; tap 6 lists it
            // as profile name and reference.
            Assert.Contains("badge 1", phone.Do("push save profileId=1001 reference=R-81 " + Request));
            string screen = phone.Do("tap 6");
            Assert.Contains("Work - R-81", screen);

            screen = phone.Run("tap 1", "tap 2");
            AssertLogged("SetNotificationStatus 1001 R-81: rejected");
            Assert.DoesNotContain("badge", screen);
        }

        [Fact]
        public void AnswersFromNotificationButtonsAndAlertsWhenRefused()
        {
            Harness.Fresh();
            Harness.SaveProfile("Work", "1001");
            Harness.SaveProfile("Other", "1002");
            var phone = Harness.StartPhone();

            Assert.DoesNotContain("popup", phone.Do("push accept profileId=1001 reference=R-91 " + Request));
            AssertLogged("SetNotificationStatus 1001 R-91: accepted");
            phone.Do("push reject profileId=1001 reference=R-92 " + Request);
            AssertLogged("SetNotificationStatus 1001 R-92: rejected");

            // Push kinds accept and reject answer from the notification's buttons with no popup;
            // the server refuses this answer for 1002, shown as an alert.
            string screen = phone.Do("push accept profileId=1002 reference=R-93 " + Request);
            Assert.Contains("alert: Alert: The request could not be accepted.", screen);
        }

        [Fact]
        public void ButtonsStillAnswerAfterPasswordPopups()
        {
            Harness.Fresh();
            Harness.SaveProfile("Work", "1001");
            Harness.SaveProfile("Bank", "1003", "123456");
            var phone = Harness.StartPhone();

            // Password popups answered right, then wrong, must not keep later button answers for
            // another profile from reaching the server.
            Assert.Contains("== ProfilePage", phone.Run("tap 6", "type 1 123456", "tap 2"));
            phone.Do("back");
            phone.Do("push accept profileId=1001 reference=R61 " + Request);
            AssertLogged("SetNotificationStatus 1001 R61: accepted");

            Assert.Contains("The password is wrong.", phone.Run("push show profileId=1003 reference=R62 " + Request, "type 1 111111", "tap 2"));
            phone.Do("push reject profileId=1001 reference=R63 " + Request);
            AssertLogged("SetNotificationStatus 1001 R63: rejected");
        }

        [Fact]
        public void LanguageAppliesAtTheNextStart()
        {
            Harness.Fresh();
            var phone = Harness.StartPhone();

            Assert.Contains("alert: Uyarı: Yeni dil için uygulamayı yeniden başlatın. [Tamam]", phone.Run("tap 2", "tap 1"));
            // A new phone stands for the next start; it reads the language from the settings file
            // in the data folder that all phones of the run share.
            string screen = Harness.StartPhone().Run("", "tap 5");
            Assert.Contains("== MainPage \"Profiller\"", screen);
            Assert.Contains("Adım 1", screen);

            Harness.StartPhone().Run("back", "tap 2", "tap 2");
            Assert.Contains("== MainPage \"Profiles\"", Harness.StartPhone().Do(""));
        }
    }
}
