/*
 * Drives a phone through the DeviceSession harness with text commands ("tap", "wait", "pull",
 * "pick", "back") and checks the screen, which comes back as a list of "kind: text" lines. Each
 * test registers by code through Register and then reads lists through Rows, which opens a tab,
 * waits for a known row and keeps the first column of each "row:" line. Network effects are read
 * from the ServiceConsole log: FileRequests counts HEAD requests for remarks files, and
 * Confirmations parses the CONFIRMATION lines. Requests run in the background, so checks on them
 * go through WaitFor instead of asserting at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRADEX.bellatia.MobileClient.Tests.Harness;
using Xunit;

namespace PRIRADEX.bellatia.MobileClient.Tests
{
    /// <summary>
    /// The remark lists, the category filter, remark details and reading confirmations, on a phone
    /// registered with the code EAST-WING (remark group East of the web service's sample data).
    /// </summary>
    public class RemarksTests
    {
        [Fact]
        public void EachListShowsItsRemarksInItsOrder()
        {
            // Each test builds its own session, and the using declaration disposes it when the
            // method returns.
            using var phone = Register(new DeviceSession());

            // Assert.Equal compares the sequences, so these lines fix the order of the rows as
            // well as which rows appear.
            Assert.Equal(new[] { "Pharmacy robot stopped", "Lift B out of order" }, Rows(phone, "Active / ongoing", "Lift B"));
            Assert.Equal(new[] { "Stock count", "Fire drill" }, Rows(phone, "Upcoming", "Fire drill"));
            Assert.Equal(new[] { "Car park closed", "Cold room alarm" }, Rows(phone, "Expired", "Cold room"));
            // The awaited text is the last expected row, so every row should already be listed
            // when the list is read.
            Assert.Equal(new[] { "Fire drill", "Stock count", "Pharmacy robot stopped", "Lift B out of order", "Cold room alarm", "Car park closed" },
                Rows(phone, "Not opened", "Car park"));
            // No remark has been opened yet, so Past shows only its placeholder row; Screen is
            // used because there is no row text to wait for.
            Assert.Contains("row: No messages available.", Screen(phone, "Past"));

            // Pull-to-refresh and More → Refresh each ask for the remarks file again.
            phone.Do("tap Active / ongoing");
            // The baseline is taken before the pull, so the wait below looks only for HEAD
            // requests made after it.
            var asked = FileRequests(phone);
            phone.Do("pull");
            WaitFor(() => FileRequests(phone) > asked);
            phone.Do("tap icon:F1D9");
            phone.Do("tap Refresh");
            // Requiring asked + 1 means the menu refresh must add a request of its own beyond the
            // pull's; WaitFor fails after 15 seconds.
            WaitFor(() => FileRequests(phone) > asked + 1);
        }

        [Fact]
        public void FilterLeavesOneCategoryOrTheUncategorized()
        {
            using var phone = Register(new DeviceSession());
            Rows(phone, "Active / ongoing", "Lift B");

            // Filter returns the page as it was when opened, so the picker still shows [All]; the
            // options are the two fixed entries and the one category found among the active rows.
            Assert.Contains("picker: Categories: [All] [[All] | [Uncategorized] | Pharmacy]", Filter(phone, "Pharmacy"));
            var screen = phone.Screen();
            // The "(f)" suffix marks a filtered list; after Reset the title loses it.
            Assert.Contains("title: Active / ongoing(f)", screen);
            Assert.Equal(new[] { "Pharmacy robot stopped" }, Rows(screen));

            // [Uncategorized] keeps only rows without a category, which here is the lift remark.
            Filter(phone, "[Uncategorized]");
            Assert.Equal(new[] { "Lift B out of order" }, Rows(phone.Screen()));

            phone.Do("tap icon:F1D9");
            phone.Do("tap Filter");
            phone.Do("tap Reset");
            phone.Do("tap Close");
            screen = phone.Screen();
            Assert.Contains("title: Active / ongoing", screen);
            // Reset then Close brings back both active rows.
            Assert.Equal(2, Rows(screen).Count);

            // The expired list builds its filter from its own rows.
            Rows(phone, "Expired", "Cold room");
            // Here Pharmacy keeps Cold room alarm rather than the robot remark, so the filter
            // applies to the expired rows and not to the active ones.
            Filter(phone, "Pharmacy");
            Assert.Equal(new[] { "Cold room alarm" }, Rows(phone.Screen()));
        }

        [Fact]
        public void DetailsShowTheTabsMarkReadAndConfirm()
        {
            // The web service of this session is given to both phone starts, so its console keeps
            // every confirmation and the restart below finds the same server data.
            using var service = new DeviceSession();
            string dataFolder;
            using (var phone = Register(new DeviceSession(service: service)))
            {
                // The folder is saved so that the restart below opens the same local database.
                dataFolder = phone.DataFolder;
                Rows(phone, "Active / ongoing", "Lift B");
                phone.Do("tap Pharmacy robot stopped");
                var general = phone.Screen();
                Assert.Contains("page: General", general);
                Assert.Contains("label: Pharmacy", general);
                Assert.Contains("label: Order drugs by phone.", general);
                phone.Do("tap Status update");
                Assert.Contains("label: A technician is on site.", phone.Screen());

                // Three languages: the toolbar item switches the shown one.
                phone.Do("tap Messages");
                phone.Do("tap français");
                var french = phone.Screen();
                Assert.Contains("label: Robot de pharmacie en panne", french);
                Assert.Contains("label: Un technicien est sur place.", french);
                phone.Do("tap Messages");
                // Switching back to English before leaving keeps the row texts read by the later
                // checks in English.
                phone.Do("tap en");
                phone.Do("back");

                // Opening the remark takes it out of Not opened and puts it in Past.
                Assert.DoesNotContain("Pharmacy robot stopped", Rows(phone, "Not opened", "Car park"));
                Assert.Contains("Pharmacy robot stopped", Rows(phone, "Past", "Pharmacy robot"));

                // The resolve message shows on the Status tab of an expired remark.
                Rows(phone, "Expired", "Cold room");
                phone.Do("tap Cold room alarm");
                phone.Do("tap Status update");
                Assert.Contains("label: The cold room is cold again.", phone.Screen());
                phone.Do("back");

                // Shown in a list: Displayed; opened: Read, which the lists shown since keep.
                WaitFor(() => service.ServiceConsole.Contains("Read Resolve of remark 99999999"));
                var received = Confirmations(service);
                Assert.Contains("Displayed Remark 88888888-8888-8888-8888-888888888888", received);
                Assert.Contains("Read StatusUpdate 77777777-7777-7777-7777-777777777777", received);
                Assert.Contains("Read Remark 99999999-9999-9999-9999-999999999999", received);
                // Last picks the newest confirmation for this remark; it must be Read, so showing
                // it in a list afterwards did not send a Displayed over it.
                Assert.Equal("Read Remark 77777777-7777-7777-7777-777777777777", received.Last(c => c.EndsWith("Remark 77777777-7777-7777-7777-777777777777")));
            }

            // After a restart the history entry comes back from the database with its resolve message.
            using var again = new DeviceSession(dataFolder, service: service);
            Rows(again, "Past", "Cold room");
            again.Do("tap Cold room alarm");
            // The history entry keeps its resolve time, shown relative to today.
            Assert.Contains(again.Screen(), line => line.StartsWith("label: Resolved at Yesterday"));
            again.Do("tap Status update");
            Assert.Contains("label: The cold room is cold again.", again.Screen());
        }

        #region Helpers

        /// <summary>
        /// Returns the same session, so a call can be wrapped directly in a using.
        /// </summary>
        private static DeviceSession Register(DeviceSession phone)
        {
            phone.Do("tap Let's go");
            phone.Do("tap Add registration");
            phone.Do("tap Registration with code");
            phone.Do("type \"Registration with code\" EAST-WING");
            phone.Do("tap Register");
            phone.Do("wait Dashboard");
            return phone;
        }

        private static List<string> Screen(DeviceSession phone, string tab)
        {
            phone.Do("tap " + tab);
            return phone.Screen();
        }

        /// <summary>The reasons of the list's rows, once the list shows <paramref name="awaited"/>.</summary>
        private static List<string> Rows(DeviceSession phone, string tab, string awaited)
        {
            phone.Do("tap " + tab);
            // Waiting first stops Rows from reading a list that is still loading or is left over
            // from the previous tab.
            phone.Do("wait " + awaited);
            return Rows(phone.Screen());
        }

        /// <summary>
        /// Strips the five-character "row: " prefix and keeps the text before the first " | "; for
        /// example "row: Lift B out of order | x" gives "Lift B out of order".
        /// </summary>
        private static List<string> Rows(List<string> screen) =>
            screen.Where(line => line.StartsWith("row: ")).Select(line => line.Substring(5).Split(" | ")[0]).ToList();

        /// <summary>More → Filter, picks a category and closes; returns the filter page as it was opened.</summary>
        private static List<string> Filter(DeviceSession phone, string category)
        {
            phone.Do("tap icon:F1D9");
            phone.Do("tap Filter");
            var page = phone.Screen();
            phone.Do("pick Categories " + category);
            phone.Do("tap Close");
            return page;
        }

        /// <summary>
        /// Each refresh is counted by a console line with a HEAD request on the remarks file path.
        /// </summary>
        private static int FileRequests(DeviceSession phone) =>
            phone.ServiceConsole.Split('\n').Count(line => line.Contains("HEAD /api/v2/remarkfiles/"));

        /// <summary>What the web service received, in order: "TYPE FRAGMENT REMARK".</summary>
        private static List<string> Confirmations(DeviceSession service) =>
            service.ServiceConsole.Split('\n').Where(line => line.Contains(" CONFIRMATION "))
                .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Select(words => $"{words[2]} {words[3]} {words[Array.IndexOf(words, "remark") + 1]}").ToList();

        private static void WaitFor(Func<bool> condition)
        {
            // The condition is checked before each 200 ms sleep, so a condition that already holds
            // returns at once; otherwise polling stops at 15 seconds.
            for (var end = DateTime.UtcNow.AddSeconds(15); !condition(); Thread.Sleep(200))
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
            }
        }

        #endregion
    }
}
