/*
 * Checks where the app starts: a fresh data folder shows the welcome page with its button and a
 * checkbox, and Let's go leads to the login registrations route; a later start on the same folder
 * goes straight there.
 */
using System.Linq;
using PRIRADEX.bellatia.MobileClient.Tests.Harness;
using Xunit;

namespace PRIRADEX.bellatia.MobileClient.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsWelcomeThenLoginRegistrations()
        {
            using var phone = new DeviceSession();
            var welcome = phone.Screen();
            Assert.Contains("page: Welcome", welcome);
            Assert.Contains("button: Let's go", welcome);
            Assert.Contains(welcome, line => line.StartsWith("checkbox:"));

            phone.Do("tap Let's go");
            Assert.Contains("route: //login/loginRegistrations", phone.Screen());
        }

        [Fact]
        public void SecondStartGoesStraightToLoginRegistrations()
        {
            string dataFolder;
            using (var phone = new DeviceSession())
            {
                phone.Do("tap Let's go");
                // The folder is kept so that the restart sees that the welcome step was finished.
                dataFolder = phone.DataFolder;
            }

            using var again = new DeviceSession(dataFolder);
            var screen = again.Screen();
            Assert.Contains("route: //login/loginRegistrations", screen);
            Assert.DoesNotContain("page: Welcome", screen);
        }
    }
}
