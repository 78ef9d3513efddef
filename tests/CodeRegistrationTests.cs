/*
 * Tests code registration end to end. Each test starts a device session, registers with a sample
 * code, and reads the dashboard tiles through WaitForCounts until they match an expected string
 * such as NorthCounts. Two tests share one web service across device sessions or put a
 * TamperingProxy between device and service. They then use FileRequests to count the service's
 * HEAD and GET log lines for a remarks file, which shows what was downloaded. WaitFor polls its
 * condition every 200 ms for up to 30 s and returns either way, so every caller asserts on the
 * result itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRADEX.bellatia.MobileClient.Tests.Harness;
using Xunit;

namespace PRIRADEX.bellatia.MobileClient.Tests
{
    /// <summary>
    /// Code registration from its page and the remarks file's way from the web service through the
    /// client's loader (HEAD, GET, signature, decryption, parser, storage) to the dashboard.
    /// </summary>
    public class CodeRegistrationTests
    {
        // Sample group North: 1111 active and 4444 expired in the forced category "Lab system",
        // 3333 upcoming in "Network", which the device is not subscribed to; 1111 and 4444 unread.
        private const string NorthCounts = "Active / ongoing 1 | Not opened 2 | Upcoming 0 | Expired 1 | Past 0";
        // Sample group South (encrypted): 5555 active without category, 6666 upcoming in the forced
        // category "Lab results"; both unread.
        private const string SouthCounts = "Active / ongoing 1 | Not opened 2 | Upcoming 1 | Expired 0 | Past 0";
        /// <summary>
        /// Expected tiles when nothing has been loaded or stored, as after a refused remarks file.
        /// </summary>
        private const string NoCounts = "Active / ongoing 0 | Not opened 0 | Upcoming 0 | Expired 0 | Past 0";

        [Fact]
        public void CodeRegistrationRefusesEmptyAndWrongCodesThenLandsOnTheDashboard()
        {
            using var phone = new DeviceSession();
            OpenCodePage(phone);

            // Register with an empty field stays on the code page and shows the validation label.
            phone.Do("tap Register");
            var empty = phone.Screen();
            Assert.Contains("page: CodeRegistration", empty);
            Assert.Contains("label: Verification code can not be empty", empty);

            phone.Do("type \"Registration with code\" WRONG-CODE");
            phone.Do("tap Register");
            // The refusal comes back from the service later, so the test waits for text from its
            // label.
            phone.Do("wait Check the code");
            var wrong = phone.Screen();
            Assert.Contains("page: CodeRegistration", wrong);
            Assert.Contains("label: The registration has failed. Check the code and your device description and try again, please.", wrong);

            phone.Do("type \"Registration with code\" NORTH-WARD3");
            phone.Do("tap Register");
            Assert.Equal(NorthCounts, WaitForCounts(phone, NorthCounts));
            // ServiceConsole is the service's captured output; REGISTERED there shows that the
            // registration reached the service.
            Assert.Contains("REGISTERED", phone.ServiceConsole);

            // Home and then resume send the app to the background and back; the tiles must show
            // the same counts afterwards.
            phone.Do("home");
            phone.Do("resume");
            Assert.Equal(NorthCounts, WaitForCounts(phone, NorthCounts));
            phone.Do("tap Not opened");
            // Only lines starting with "row: " are remark rows; two match the unread remarks 1111
            // and 4444 counted in NorthCounts.
            var unread = phone.Screen().Where(line => line.StartsWith("row: ")).ToList();
            Assert.Equal(2, unread.Count);
            Assert.Contains(unread, row => row.StartsWith("row: Scheduled maintenance"));
            Assert.Contains(unread, row => row.StartsWith("row: Phone system failure | Resolved at"));
        }

        [Fact]
        public void EncryptedRemarksFileIsLoadedStoredAndShownAgainAfterARestart()
        {
            // This session owns the web service that both device sessions below share; its own
            // device is started too but is never driven.
            using var service = new DeviceSession();
            string dataFolder;
            // The inner using ends this device before the second session starts, while the outer
            // session's service keeps running and the data folder stays.
            using (var phone = new DeviceSession(service: service))
            {
                dataFolder = phone.DataFolder;
                Register(phone, "SOUTH-LAB");
                Assert.Equal(SouthCounts, WaitForCounts(phone, SouthCounts));
                phone.Do("tap Upcoming");
                Assert.Contains(phone.Screen(), line => line.StartsWith("row: Analyser service"));
            }

            // The file has not changed since: the restart asks with HEAD only and shows what it stored.
            using var again = new DeviceSession(dataFolder, service: service);
            // The second device on the same data folder must show the stored counts.
            Assert.Equal(SouthCounts, WaitForCounts(again, SouthCounts));
            // Exactly one GET across both runs, with at least one HEAD per run, shows that the
            // restart checked for changes without downloading the file again.
            Assert.Single(FileRequests(service, "GET", "5b1d0c7e-0000-4000-8000-000000000002"));
            Assert.True(FileRequests(service, "HEAD", "5b1d0c7e-0000-4000-8000-000000000002").Count >= 2);
        }

        [Fact]
        public void RemarksFileIsRefusedWhenTamperedOrNewerThanTheAppAndLoadedOnceSound()
        {
            using var service = new DeviceSession();
            // Changing one character in the served file makes its signature no longer match the
            // content.
            using var proxy = new TamperingProxy(service.ServiceUrl)
            {
                Tamper = file => file.Replace("Scheduled maintenance", "Scheduled maintenancf")
            };
            // This entry overrides the session's default web service URL, so the device talks to
            // the proxy.
            using var phone = new DeviceSession(service: service, environment: new Dictionary<string, string> { ["BELLATIA_WEBSERVICE_URL"] = proxy.Url + "/api/v2/" });

            Register(phone, "NORTH-WARD3");
            // Waiting until the proxy has served the first file ensures the zero tiles come from a
            // refused file, not from one not yet fetched.
            WaitFor(() => proxy.RemarksFilesServed == 1);
            Assert.Equal(NoCounts, WaitForCounts(phone, NoCounts));

            // Signed again after the edit, but of a version above what the app reads.
            proxy.Tamper = file => TamperingProxy.Resign(file, text => text.Replace("version=\"1.6.0.6\"", "version=\"1.7.0.0\""));
            // Resign signs the edited text again, so this time only the version check can refuse
            // the file.
            phone.Do("tap Refresh");
            phone.Do("wait Please go to the App Store");
            phone.Do("tap Cancel");
            // The refused file was still downloaded, so the proxy's count rises to 2.
            Assert.Equal(2, proxy.RemarksFilesServed);
            Assert.Contains("label: Please update the app", phone.Screen());
            Assert.Equal(NoCounts, WaitForCounts(phone, NoCounts));

            // Clearing Tamper lets the next refresh bring the sound file, which must yield the
            // full North counts and remove the update label.
            proxy.Tamper = null;
            phone.Do("tap Refresh");
            Assert.Equal(NorthCounts, WaitForCounts(phone, NorthCounts));
            Assert.DoesNotContain("label: Please update the app", phone.Screen());
        }

        [Fact]
        public void DashboardPullLoadsNewRemarksAndBackLeavesTheAppOnlyFromTheDashboard()
        {
            using var phone = new DeviceSession();
            Register(phone, "NORTH-WARD3");
            Assert.Equal(NorthCounts, WaitForCounts(phone, NorthCounts));
            Assert.Contains("route: //dashboard", phone.Screen());

            // A copy of the active remark 1111 under a new id is added to the service's file meanwhile.
            var file = Path.Combine(phone.ServiceData, "remarkgroups", "5b1d0c7e-0000-4000-8000-000000000001", "remarks.xml");
            var text = File.ReadAllText(file);
            // The copy runs from the start of remark 1111 up to the file's first </remark>, so
            // remark 1111 must come first in the file for the length to be positive.
            var start = text.IndexOf("<remark id=\"1111");
            var remark = text.Substring(start, text.IndexOf("</remark>") - start);
            // Ids starting with 11111111- and 22222222- become 12121212- and 23232323-, making the
            // copy a new remark; it is placed first inside <remarks> with its closing tag added
            // back.
            File.WriteAllText(file, text.Replace("<remarks>", "<remarks>" + remark.Replace("11111111-", "12121212-").Replace("22222222-", "23232323-") + "</remark>"));
            phone.Do("pull");
            // One more active and one more unopened remark than NorthCounts; the other tiles are
            // unchanged.
            const string counts = "Active / ongoing 2 | Not opened 3 | Upcoming 0 | Expired 1 | Past 0";
            Assert.Equal(counts, WaitForCounts(phone, counts));

            // Back from each of these pages must land on the dashboard route.
            foreach (var page in new[] { "Settings", "About", "Registrations", "Categories" })
            {
                phone.Do("tap " + page);
                phone.Do("back");
                Assert.Contains("route: //dashboard", phone.Screen());
            }
            // Only on the dashboard does back end the app, which the device reports as the single
            // line finished.
            Assert.Equal(new[] { "finished" }, phone.Do("back"));
        }

        private static void OpenCodePage(DeviceSession phone)
        {
            phone.Do("tap Let's go");
            phone.Do("tap Add registration");
            phone.Do("tap Registration with code");
        }

        private static void Register(DeviceSession phone, string code)
        {
            OpenCodePage(phone);
            phone.Do($"type \"Registration with code\" {code}");
            phone.Do("tap Register");
            phone.Do("wait Active / ongoing");
        }

        /// <summary>
        /// The dashboard's tiles ("name count | ..."), read until they show the expected ones or 30 s
        /// have passed; a tile shows no count while remarks are loading.
        /// </summary>
        private static string WaitForCounts(DeviceSession phone, string expected)
        {
            var counts = string.Empty;
            WaitFor(() =>
            {
                var screen = phone.Screen();
                // The tiles are the label lines from the first tile label up to the Categories
                // label; if either is missing or they come in the wrong order, no labels are
                // taken.
                var from = screen.IndexOf("label: Active / ongoing");
                var to = screen.IndexOf("label: Categories");
                var labels = from < 0 || to < from ? new List<string>() : screen.GetRange(from, to - from).Select(line => line.Substring("label: ".Length)).ToList();
                // Labels come in name and count pairs: ["Active / ongoing", "1", "Not opened",
                // "2"] becomes "Active / ongoing 1 | Not opened 2"; an odd last label is dropped
                // by the integer halving.
                counts = string.Join(" | ", Enumerable.Range(0, labels.Count / 2).Select(i => labels[2 * i] + " " + labels[2 * i + 1]));
                return counts == expected;
            });
            // After a timeout the last reading is returned, so the caller's Assert.Equal shows
            // what the tiles held.
            return counts;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // The loop returns after 30 s even when the condition never held.
            for (var end = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < end && !condition();)
                Thread.Sleep(200);
        }

        /// <summary>
        /// Matches the service's log lines for one HTTP method and remarks file; the run of spaces
        /// after HTTP must equal the log's layout exactly.
        /// </summary>
        private static List<string> FileRequests(DeviceSession service, string method, string remarkGroup)
            => service.ServiceConsole.Split('\n').Where(line => line.Contains($"HTTP          {method} /api/v2/remarkfiles/{remarkGroup}.xml")).ToList();
    }
}
