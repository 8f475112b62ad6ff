/*
 * Checks that a newly started phone's first screen lists profiles saved straight into the
 * database, one of them with a password, and shows no badge while no requests are stored.
 */
using Xunit;

namespace DorriRix.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartListsSavedProfilesByNameWithBadgeHidden()
        {
            Harness.Fresh();
            Harness.SaveProfile("Work", "P-1");
            Harness.SaveProfile("Home", "P-2", "123456");

            string screen = Harness.StartPhone().Do("");

            Assert.Contains("== MainPage \"Profiles\"", screen);
            Assert.Contains("Work", screen);
            Assert.Contains("Home", screen);
            Assert.DoesNotContain("badge", screen);
        }
    }
}
