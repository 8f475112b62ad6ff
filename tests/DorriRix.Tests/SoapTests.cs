using DorriRix.Tools;
using Xunit;

namespace DorriRix.Tests
{
    /// <summary>The first step of adding a profile against the stand-in server: its three outcomes.</summary>
    public class SoapTests
    {
        /// <summary>
        /// AddPopupFirst reads its input from the static TempClass fields, so they are set before
        /// CheckProfileInfo runs; its task is waited on synchronously.
        /// </summary>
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
    }
}
