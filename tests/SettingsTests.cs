/*
 * Each test registers a phone by code, changes settings through the screens, then disposes that
 * session and starts another on the same DataFolder and web service to show the values were
 * stored. Register is internal so other test classes can use it. Page drops flyout lines so that
 * comparisons see only the page. The environment dictionaries passed to DeviceSession set an older
 * Android SDK or an unreachable web service for one start only. The "activities" and "crashes"
 * commands report the intents started and the state of crash reporting.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRADEX.bellatia.MobileClient.Tests.Harness;
using Xunit;

namespace PRIRADEX.bellatia.MobileClient.Tests
{
    /// <summary>Settings: appearance and language, notifications and light, extended (consent) and the error log.</summary>
    public class SettingsTests
    {
        /// <summary>Registers the phone by code and lands on the dashboard, where the settings are reachable.</summary>
        internal static void Register(DeviceSession phone)
        {
            phone.Do("tap Let's go");
            phone.Do("tap Add registration");
            phone.Do("tap Registration with code");
            phone.Do("type \"Registration with code\" NORTH-WARD3");
            phone.Do("type \"Please enter a description\" phone");
            phone.Do("tap Register");
            // Waiting on the dashboard route, not on a text, ensures Settings can be tapped next.
            phone.Do("wait route: //dashboard");
        }

        /// <summary>
        /// Without flyout lines, two captures of the same page compare equal even if the menu
        /// changes.
        /// </summary>
        private static List<string> Page(DeviceSession phone) => phone.Screen().Where(l => !l.StartsWith("flyout:")).ToList();

        [Fact]
        public void ThemeAndLanguageAreAppliedAndKeptAfterRestart()
        {
            using var service = new DeviceSession();
            string dataFolder;
            // The inner using disposes the first phone before the restart reuses its data folder.
            using (var phone = new DeviceSession(service: service))
            {
                Register(phone);
                phone.Do("tap Settings");
                phone.Do("tap Appearance and Language");
                Assert.Contains("label: White", Page(phone));

                phone.Do("tap White");
                // Tapping the current value opens a sheet titled with it.
                Assert.Contains("sheet: Theme (White)", phone.Screen());
                phone.Do("tap Blue");
                // The first tap picks Blue and closes the sheet; the second taps the label, which
                // now reads Blue, to open the sheet again, and Black ends up saved.
                phone.Do("tap Blue");
                phone.Do("tap Black");

                // The language value works like the theme value: tapping it opens the sheet, and
                // picking closes it.
                phone.Do("tap English");
                phone.Do("tap Deutsch");
                Assert.Contains("label: Deutsch", Page(phone));
                phone.Do("tap Language");
                Assert.Contains("sheet: Language (Deutsch)", phone.Screen());
                phone.Do("tap français");
                dataFolder = phone.DataFolder;
            }

            // Same folder and same web service, so this start reads what the first one saved.
            using var again = new DeviceSession(dataFolder, service);
            again.Do("tap Settings");
            again.Do("tap Appearance and Language");
            var page = Page(again);
            Assert.Contains("label: Black", page);
            Assert.Contains("label: français", page);
            // No French resources: the texts stay English.
            Assert.Contains("title: Appearance and Language", page);

            // Choosing the current language changes nothing.
            again.Do("tap Language");
            Assert.Contains("sheet: Language (français)", again.Screen());
            again.Do("tap français");
            // The whole page is compared line by line, so choosing the current language again must
            // change nothing on it.
            Assert.Equal(page, Page(again));
        }

        [Fact]
        public void NotificationsAreEditedOnOldAndroidAndOpenTheSystemSettingsOnNew()
        {
            using var service = new DeviceSession();
            // Without an SDK override the app takes the newer-Android path and opens the system
            // channel settings, so exactly one activity is started and the page stays on Settings.
            using (var recent = new DeviceSession(service: service))
            {
                Register(recent);
                recent.Do("tap Settings");
                recent.Do("tap Notifications");
                Assert.Contains("page: Settings", recent.Screen());
                var started = Assert.Single(recent.Do("activities"));
                Assert.Contains("act=android.settings.CHANNEL_NOTIFICATION_SETTINGS", started);
            }

            // A BELLATIA_ANDROID_SDK of 25 makes the app edit notifications on its own pages
            // instead.
            var old = new Dictionary<string, string> { ["BELLATIA_ANDROID_SDK"] = "25" };
            string dataFolder;
            using (var phone = new DeviceSession(service: service, environment: old))
            {
                Register(phone);
                phone.Do("tap Settings");
                phone.Do("tap Notifications");
                phone.Do("check Vibration");
                phone.Do("check Notification sound");
                phone.Do("tap Notification light");
                phone.Do("check Enabled");
                phone.Do("slide Green 0");
                phone.Do("slide Blue 0");
                // Red is never moved, so it stays at 255; with Green and Blue at 0 the preview is
                // opaque red, #FF alpha then FF0000.
                Assert.Contains("box: #FFFF0000", phone.Screen());
                Assert.Empty(phone.Do("activities"));
                dataFolder = phone.DataFolder;
            }

            // The same environment is passed again; without it the restart would take the
            // newer-Android path.
            using var again = new DeviceSession(dataFolder, service, old);
            again.Do("tap Settings");
            again.Do("tap Notifications");
            var notifications = again.Screen();
            Assert.Contains("checkbox: [x] Vibration", notifications);
            Assert.Contains("checkbox: [x] Notification sound", notifications);
            again.Do("tap Notification light");
            var light = again.Screen();
            Assert.Contains("checkbox: [x] Enabled", light);
            // Red was never slid, yet it reads 255 after the restart, so it comes back from the
            // stored colour.
            Assert.Contains("slider: Red: 255", light);
            Assert.Contains("slider: Green: 0", light);
            Assert.Contains("box: #FFFF0000", light);
        }

        [Fact]
        public void ConsentIsSwitchedAndFailedCallsAreListedSharedDeletedAndCleared()
        {
            // One web service for every start of the phone; its own phone stays on the welcome page.
            using var service = new DeviceSession();
            string dataFolder;
            using (var phone = new DeviceSession(service: service))
            {
                Register(phone);
                dataFolder = phone.DataFolder;
            }

            // The web service cannot be reached: the calls fail and are logged.
            var unreachable = new Dictionary<string, string> { ["BELLATIA_WEBSERVICE_URL"] = "http://127.0.0.1:1/api/v2/" };
            // The unreachable URL applies to this start only; the later starts leave it out and
            // reach the service.
            using (var phone = new DeviceSession(dataFolder, service, unreachable))
            {
                // The refresh fails, and the failure shows up in the tracked exceptions reported
                // by "crashes".
                phone.Do("tap Refresh");
                Assert.Contains(phone.Do("crashes"), line => line.StartsWith("tracked: HttpRequestException"));

                phone.Do("tap Settings");
                phone.Do("tap Extended");
                phone.Do("check Allow sending error logs");
                // The first line of "crashes" is the reporting state; checking the box here turns
                // reporting off, and the next start confirms it stays off.
                Assert.Equal("crash reporting: off", phone.Do("crashes")[0]);

                phone.Do("tap View error logs");
                // The rows are kept from before any deletion; they give the id of the first entry
                // and the count to compare against.
                var rows = phone.Screen().Where(l => l.StartsWith("row:")).ToList();
                Assert.Contains(rows, row => row.Contains("HttpRequestException"));

                phone.Do("tap Share");
                var shared = Assert.Single(phone.Do("activities"));
                Assert.Contains("act=android.intent.action.CHOOSER", shared);
                Assert.Contains("typ=text/plain", shared);
                Assert.Contains("\"ExceptionType\":\"HttpRequestException\"", shared);

                // Swipe the first row: share it alone, then delete it.
                var first = rows[0].Split(" | ")[2];
                phone.Do("swipe " + first);
                phone.Do("tap \uF496");
                var one = phone.Do("activities").Last();
                Assert.Contains($"\"PriradexId\":\"{first}\"", one);
                // Splitting on the key gives two parts only when it occurs once, so exactly one
                // entry was shared.
                Assert.Equal(2, one.Split("\"PriradexId\"").Length);
                phone.Do("swipe " + first);
                phone.Do("tap \u5555");
                // The second swipe action removed exactly one row.
                Assert.Equal(rows.Count - 1, phone.Screen().Count(l => l.StartsWith("row:")));
            }

            using (var phone = new DeviceSession(dataFolder, service))
            {
                // This start uses the default environment; reporting is still off from the
                // previous start.
                Assert.Equal("crash reporting: off", phone.Do("crashes")[0]);
                phone.Do("tap Settings");
                phone.Do("tap Extended");
                Assert.Contains("checkbox: [ ] Allow sending error logs", phone.Screen());
                phone.Do("tap Allow sending error logs");
                Assert.Equal("crash reporting: on", phone.Do("crashes")[0]);

                phone.Do("tap View error logs");
                Assert.Contains(phone.Screen(), l => l.Contains("HttpRequestException"));
                phone.Do("tap Clear");
                // Clear empties the log, leaving only the placeholder row.
                Assert.Contains("row: There are no error logs available.", phone.Screen());
            }

            // A third start shows that both the renewed consent and the cleared log were stored.
            using var again = new DeviceSession(dataFolder, service);
            again.Do("tap Settings");
            again.Do("tap Extended");
            Assert.Contains("checkbox: [x] Allow sending error logs", again.Screen());
            again.Do("tap View error logs");
            Assert.Contains("row: There are no error logs available.", again.Screen());
        }
    }
}
