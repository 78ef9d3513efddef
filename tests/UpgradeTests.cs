/*
 * Builds the state an older install would leave before the app uses it, through the prepare
 * callback of DeviceSession: a device registered at the web service by e-mail and a
 * preferences.json in the data folder. PrepareOldInstall uses the service's client API to
 * register, verify with the code taken from the service's outbox and set subscriptions, then
 * writes the preferences with a chosen storage version. OldRemarksList and SetFileVersion shape
 * the remarks data. One test reads the migrated SQLite database directly after its session ends;
 * another checks RemarksFileCompatibility without any session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using PRIRADEX.bellatia.MobileClient.Remarks;
using PRIRADEX.bellatia.MobileClient.Tests.Harness;
using SQLite;
using Xunit;

namespace PRIRADEX.bellatia.MobileClient.Tests
{
    /// <summary>
    /// Upgrading from an older version: the preferences of an old install are migrated into the
    /// database at start, and remarks files are checked against the versions the app reads.
    /// </summary>
    public class UpgradeTests
    {
        /// <summary>
        /// Shared by the preparation and the database checks: device id, remark group id and
        /// category id.
        /// </summary>
        private const string DeviceId = "9a0c1e9a-1111-4222-8333-444455556666";
        private const string North = "5b1d0c7e-0000-4000-8000-000000000001";
        private const string Network = "GitsjC4dOk-bTF1uf4CRAg";

        [Fact]
        public void Install120MigratesAndOpensWithItsRegistrationAndRemarks()
        {
            using (var phone = new DeviceSession(prepare: session => PrepareOldInstall(session, "1.2.0",
                       $"[{{\"Id\":\"{Network}\",\"IsForced\":false}}]")))
            {
                // Waiting for a list label shows that the start got past the migration and loaded
                // the dashboard.
                phone.Do("wait Expired");
                Assert.Contains("route: //dashboard", phone.Screen());

                phone.Do("tap Registrations");
                // The registration ID is the first eight characters of DeviceId in upper case,
                // "9A0C1E9A", and the method comes from the migrated e-mail registration.
                Assert.Contains(phone.Screen(), line => line.StartsWith("row: North (clinic.example) | Registration ID: 9A0C1E9A | Method: Email"));

                // The remark of the migrated subscription (category Network, not forced) is shown.
                phone.Do("tap Upcoming");
                // This remark shows only because the Network subscription was carried over.
                phone.Do("wait Planned network outage");
            }
        }

        [Fact]
        public void MigrationStepsMoveEveryPreferenceIntoTheDatabase()
        {
            // The folder is captured inside the callback because it is read after the session is
            // disposed.
            string folder = null;
            using (var phone = new DeviceSession(prepare: session =>
                   {
                       folder = session.DataFolder;
                       // 1.0.0: categories as plain ids, remarks with the old line-break indicator.
                       PrepareOldInstall(session, "1.0.0", $"[\"{Network}\"]", OldRemarksList(session));
                   }))
            {
                phone.Do("wait Expired");
            }

            // Migration deletes preferences.json once its values are in the database.
            Assert.False(File.Exists(Path.Combine(folder, "preferences.json")));
            using var db = new SQLiteConnection(Path.Combine(folder, "awsmcdb.db3"));
            // Settings (2.0.0), stamped with the latest version.
            Assert.Equal("2.1.0|en|3|0|0", db.ExecuteScalar<string>("select PersistentStorageVersion || '|' || Culture || '|' || Theme || '|' || Flags || '|' || SendErrorLogs from ApplicationSettings"));
            // Vibration, sound and light colour come from the pnVibration, pnSound and
            // pnLightColor preferences.
            Assert.Equal("1|1|#ff00ff00", db.ExecuteScalar<string>("select UseVibration || '|' || UseSound || '|' || LightColor from NotificationSettings"));
            // Registration, remark group and remarks file (2.0.0).
            Assert.Equal("1|1|1", db.ExecuteScalar<string>($"select RegistrationMethod || '|' || RegistrationSource || '|' || RegistrationStatus from RemarkGroupRegistrations where RegistrationId = '{DeviceId}'"));
            Assert.Equal("nurse@clinic.example|North", db.ExecuteScalar<string>($"select EmailAddress || '|' || Region from EmailRegistrations where RegistrationId = '{DeviceId}'"));
            Assert.Equal(North, db.ExecuteScalar<string>($"select Id from RemarkGroups where RegistrationId = '{DeviceId}'"));
            // Exactly one remarks file row.
            Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from RemarksFiles"));
            // The plain id list (1.2.0) became a manual subscription (2.0.0), kept by the server's list.
            Assert.Equal(1, db.ExecuteScalar<int>($"select Source from CategorySubscriptions where CategoryId = '{Network}'"));
            // The old indicator became a line break (1.1.0).
            Assert.Equal("Scheduled\nmaintenance", db.ExecuteScalar<string>("select Reason from RemarkLocalizations where RemarkId = '11111111-1111-1111-1111-111111111111' and Culture = 'default'"));
            // The status update of a remark without confirmation gets a disabled confirmation that
            // was displayed, not read (2.1.0).
            Assert.Equal("2|0|0", db.ExecuteScalar<string>("select State || '|' || Type || '|' || [ReadTimestamp ] from RemarkConfirmations where FragmentId = '22222222-2222-2222-2222-222222222222'"));
            // Together with the ReadTimestamp of 0 above: displayed, not read.
            Assert.NotEqual(0L, db.ExecuteScalar<long>("select [DisplayedTimestamp ] from RemarkConfirmations where FragmentId = '22222222-2222-2222-2222-222222222222'"));
        }

        [Fact]
        public void RemarksFileOutsideTheRangeAsksForAnUpdateAndOneInsideLoads()
        {
            using var phone = new DeviceSession(prepare: session =>
            {
                // An empty selection makes PrepareOldInstall send an empty category list; the file
                // version is then moved outside the readable range.
                PrepareOldInstall(session, "1.2.0", "[]");
                SetFileVersion(session, "2.0.0.0");
            });

            // The incompatible file brings up the update alert instead of loading.
            phone.Do("wait Please update the app");
            Assert.Contains(phone.Screen(), line => line.StartsWith("alert message: Please go to the App Store or Play Store and update this app."));
            phone.Do("tap Cancel");

            // An older listed version is taken through the stylesheets of the later versions.
            SetFileVersion(phone, "1.0.0.0");
            phone.Do("tap Refresh");
            phone.Do("tap Active / ongoing");
            phone.Do("wait Scheduled maintenance");
            Assert.DoesNotContain("label: Please update the app", phone.Screen());
            // No crash line may mention either of these codes once the older file has loaded.
            Assert.DoesNotContain(phone.Do("crashes"), line => line.Contains("56F9") || line.Contains("C500"));
        }

        [Fact]
        public void CompatibleVersionsLieBetweenMinimumAndMaximumInclusive()
        {
            Assert.True(RemarksFileCompatibility.IsCompatible(new Version(1, 0, 0, 0)));
            Assert.True(RemarksFileCompatibility.IsCompatible(new Version(1, 6, 0, 6)));
            Assert.False(RemarksFileCompatibility.IsCompatible(new Version(1, 7, 0, 0)));
            Assert.False(RemarksFileCompatibility.IsCompatible(new Version(2, 0, 0, 0)));
            Assert.False(RemarksFileCompatibility.IsCompatible(new Version(0, 9)));
        }

        #region Preparation

        /// <summary>
        /// The state an old install leaves: the device registered at the web service by e-mail (with
        /// its subscriptions), and the app's data in the preferences.
        /// </summary>
        private static void PrepareOldInstall(DeviceSession session, string version, string selectedCategories, string remarksList = null)
        {
            var client = session.ServiceUrl + "/api/v2/client/";
            // Registering by e-mail makes the service write a verification mail to outbox.txt in
            // its data folder.
            Send(HttpMethod.Post, client + "devices", new { email = "nurse@clinic.example", deviceid = DeviceId, culture = "en" });
            // The last match is the code just sent, because the outbox can hold earlier mails;
            // Groups[1] is the code word itself.
            var token = Regex.Matches(File.ReadAllText(Path.Combine(session.ServiceData, "outbox.txt")), "verification code is (\\w+)").Last().Groups[1].Value;
            // Sends the code to verify the device for the North group.
            Send(HttpMethod.Put, client + $"remarkgroups/{North}/devices/{DeviceId}", new { token });
            // The server's subscriptions follow the preference: Network only if the
            // selected-categories text contains its id, otherwise an empty array.
            Send(HttpMethod.Put, client + $"devices/{DeviceId}/categories", new { categories = selectedCategories.Contains(Network) ? new[] { Network } : new string[0] });

            // Old key names and plain JSON values as an older version stored them; the migration
            // tests read these back from the database.
            var preferences = new Dictionary<string, object>
            {
                ["persistentStorageVersion"] = version,
                ["IsFirstAppStart"] = false,
                ["culture"] = "en",
                ["ThemeName"] = 3,
                ["SendCrashReports"] = false,
                ["internalDeviceId"] = DeviceId,
                ["RemarkGroupId"] = North,
                ["LicenseRegisteredName"] = "Example Clinic Ltd.",
                ["pathToRemarksFile"] = $"{session.ServiceUrl}/api/v2/remarkfiles/{North}.xml",
                ["emailAddress"] = "nurse@clinic.example",
                ["RemarkGroupRegion"] = "North",
                ["usedRegistrationMethodSetting"] = 1,
                ["SelectedCategories"] = selectedCategories,
                ["pnVibration"] = true,
                ["pnSound"] = true,
                ["pnLightColor"] = "#ff00ff00"
            };
            // Only the 1.0.0 test passes an old remarks list.
            if (remarksList != null)
                preferences["remarksList"] = remarksList;
            File.WriteAllText(Path.Combine(session.DataFolder, "preferences.json"), JsonSerializer.Serialize(preferences));
        }

        /// <summary>
        /// The served remark 1111… as an old install kept it (indented with CR LF, texts with the
        /// old line-break indicator), last updated when the service's file was, so that loading
        /// the file keeps it as migrated.
        /// </summary>
        private static string OldRemarksList(DeviceSession session)
        {
            using var http = new HttpClient();
            // Value throws if the response has no Last-Modified header.
            var lastModified = http.Send(new HttpRequestMessage(HttpMethod.Head, $"{session.ServiceUrl}/api/v2/remarkfiles/{North}.xml")).Content.Headers.LastModified.Value;
            // LastUpdate uses the MMddHHmmss form of the served file's time. The C# literal for
            // the reason yields the JSON text \\n, which decodes to a backslash followed by n, not
            // a line break.
            var lines = new[]
            {
                "[",
                "  {",
                "    \"Id\": \"11111111-1111-1111-1111-111111111111\",",
                "    \"StartTime\": { \"Localization\": \"Utc\", \"IsVisible\": true, \"UtcValue\": \"2020-01-01T00:00:00Z\" },",
                "    \"EndTime\": { \"Localization\": \"Utc\", \"IsVisible\": true, \"UtcValue\": \"2099-01-01T00:00:00Z\" },",
                $"    \"LastUpdate\": \"{lastModified.UtcDateTime:MMddHHmmss}\",",
                "    \"ReadingConfirmationState\": \"Disabled\",",
                "    \"Reason\": {",
                "      \"AllTextStrings\": {",
                "        \"default\": \"Scheduled\\\\nmaintenance\"",
                "      }",
                "    },",
                "    \"Message\": {",
                "      \"AllTextStrings\": {",
                "        \"default\": \"The lab system is down.\"",
                "      }",
                "    },",
                "    \"StatusUpdate\": {",
                "      \"Id\": \"22222222-2222-2222-2222-222222222222\",",
                "      \"ViewedAt\": \"2024-05-01T10:00:00Z\",",
                "      \"Message\": {",
                "        \"AllTextStrings\": {",
                "          \"default\": \"Back soon\"",
                "        }",
                "      }",
                "    }",
                "  }",
                "]"
            };
            // Joined with CR LF as an older install wrote it.
            return string.Join("\r\n", lines);
        }

        private static void SetFileVersion(DeviceSession session, string version)
        {
            var file = Path.Combine(session.ServiceData, "remarkgroups", North, "remarks.xml");
            // Replaces only the version attribute of remarksFile; if the pattern is absent, the
            // file is written back unchanged.
            File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "<remarksFile version=\"[^\"]*\"", $"<remarksFile version=\"{version}\""));
        }

        private static void Send(HttpMethod method, string url, object body)
        {
            using var http = new HttpClient();
            var request = new HttpRequestMessage(method, url) { Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json") };
            // A non-success status throws here, so a failed step fails the test during
            // preparation.
            http.Send(request).EnsureSuccessStatusCode();
        }

        #endregion
    }
}
