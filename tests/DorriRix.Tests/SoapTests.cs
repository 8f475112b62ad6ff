using DorriRix.Crypto;
using DorriRix.Helpers;
using DorriRix.Tools;
using OtpNet;
using System;
using Xunit;

namespace DorriRix.Tests
{
    /// <summary>The app's SOAP calls against the stand-in server, as the add and answer jobs make them.</summary>
    public class SoapTests
    {
        static int CheckFirst(string profileId, string stampId)
        {
            TempClass.ProfileID = profileId;
            TempClass.StampID = stampId;
            return new AddPopupFirst().CheckProfileInfo().Result.ErrorCode;
        }

        [Fact]
        public void AddPopupFirstDownloadsProfileOrAsksForDownloadPasswordOrRefusesWrongStamp()
        {
            Harness.Fresh();
            Harness.StartPhone();

            Assert.Equal(1, CheckFirst("1001", "S1001"));
            Assert.Equal("Ayşe Yılmaz", TempClass.profile.NameSurname);
            Assert.Equal("1001", TempClass.profile.ProfileId);
            Assert.Equal(Harness.ServerAddress, TempClass.profile.NotifServiceAddress);

            Assert.Equal(2, CheckFirst("1002", "S1002"));
            Assert.Equal(3, CheckFirst("1001", "wrong"));
        }

        [Fact]
        public void AddPopupTwoRefusesWrongDownloadPassword()
        {
            Harness.Fresh();
            Harness.StartPhone();
            Assert.Equal(2, CheckFirst("1002", "S1002"));

            TempClass.ProfilePass = "wrong";
            Assert.Equal(3, new AddPopupTwo().CheckProfileInfo().Result.ErrorCode);
        }

        [Fact]
        public void SetNotificationStatusAcceptsTheStoredProfilesTotpOnly()
        {
            Harness.Fresh();
            Harness.SaveProfile("Work", "1001");
            Harness.StartPhone();
            string totp = new Totp(Convert.FromHexString("3132333435363738393031323334353637383930"), step: 30, totpSize: 6).ComputeTotp();
            string wrong = ((int.Parse(totp) + 500000) % 1000000).ToString("D6");

            Assert.True(NotificationHelper.SetNotificationStatusAsync("1001", "R-1", Process.Encrypt(totp, "1001")).Result);
            Assert.False(NotificationHelper.SetNotificationStatusAsync("1001", "R-2", Process.Encrypt(wrong, "1001")).Result);
        }
    }
}
