using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Categories;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Tests.Harness;
using Xunit;

namespace PRIRADEX.bellatia.MobileClient.Tests
{
    /// <summary>The categories page, subscriptions and the category state, on the device against the web service.</summary>
    public class CategoriesTests
    {
        private const string North = "5b1d0c7e-0000-4000-8000-000000000001";
        private const string South = "5b1d0c7e-0000-4000-8000-000000000002";
        private const string Network = "GitsjC4dOk-bTF1uf4CRAg";

        [Fact]
        public void TwoRegistrationsListTheirCategoriesSubscribeAndStayLockedWhenForced()
        {
            using var phone = new DeviceSession();
            // Remark "Planned network outage" (category Network) asks for an affected confirmation.
            EditData(phone, North, "remarks.xml", s => s.Replace("<confirmation affected=\"false\" displayed=\"false\" read=\"true\" />", "<confirmation affected=\"true\" displayed=\"false\" read=\"true\" />"));
            phone.Do("tap Let's go");
            Register(phone, "NORTH-WARD3", North);
            phone.Do("tap Registrations");
            Register(phone, "SOUTH-LAB", South);

            phone.Do("tap Categories");
            var registrations = phone.Screen().Where(l => l.StartsWith("row:")).ToList();
            Assert.Equal(2, registrations.Count);
            Assert.Contains("Ward 3 tablets", registrations[0]);
            Assert.Contains("South laboratory", registrations[1]);

            // South: its forced category is ticked and its box cannot be changed.
            phone.Do("tap South laboratory");
            Assert.Equal(new[] { "row: Lab results | Lab results" }, phone.Screen().Where(l => l.StartsWith("row:")));
            Assert.Contains("  checkbox: [x] Lab results", phone.Do("row Lab results"));
            Assert.Contains("disabled", Assert.Throws<InvalidOperationException>(() => phone.Do("check Lab results")).Message);
            phone.Do("back");

            // North: a group with its count of subscribed categories, a category; ticking it stores and sends.
            phone.Do("tap Ward 3 tablets");
            var rows = phone.Screen().Where(l => l.StartsWith("row:")).ToList();
            Assert.Equal(2, rows.Count);
            Assert.StartsWith("row: Systems | Clinical systems | 1 |", rows[0]);
            Assert.Equal("row: Network | Network", rows[1]);
            phone.Do("check Network");
            WaitFor(phone, $"+{Network}");
            Assert.Contains("  checkbox: [x] Network", phone.Do("row Network"));

            // The group opens its sub-page.
            phone.Do("tap Systems");
            Assert.Contains("title: Systems", phone.Screen());
            Assert.Contains("  checkbox: [x] Lab system", phone.Do("row Lab system"));

            // Leaving the page sends the confirmation the new subscription makes due; the list shows the remark.
            phone.Do("tap Upcoming");
            WaitFor(phone, "Affected Remark of remark 33333333-3333-3333-3333-333333333333");
            Assert.Contains(phone.Screen(), l => l.StartsWith("row: Planned network outage"));

            // Back on the categories (the shell keeps the pushed pages), unticking hides the remark again and the web service drops the subscription.
            phone.Do("tap Categories");
            phone.Do("back");
            Assert.Contains("title: Ward 3 tablets (Example Clinic Ltd.)", phone.Screen());
            phone.Do("check Network");
            WaitFor(phone, $"-{Network}; now [4AQlP4lP00GaDAMF6CwzAQ]");
            phone.Do("tap Upcoming");
            Assert.DoesNotContain(phone.Screen(), l => l.StartsWith("row: Planned network outage"));
        }

        [Fact]
        public void ChangedHierarchyShowsNewCategoryAndAsksBeforeLeavingHiddenOne()
        {
            using var phone = new DeviceSession();
            // Dated sample categories, so that only the category added later is new.
            EditData(phone, North, "categories.json", s => s.Replace("\"Id\": \"", "\"CreatedOn\": \"2024-01-01T00:00:00Z\", \"UpdatedOn\": \"2024-01-01T00:00:00Z\", \"Id\": \""));
            phone.Do("tap Let's go");
            Register(phone, "NORTH-WARD3", North);
            var registered = Stopwatch.StartNew();
            phone.Do("tap Categories");
            phone.Do("check Network");
            WaitFor(phone, $"+{Network}");

            // The server adds "Imaging" and hides "Network"; the hierarchy is asked for again after 30 s.
            EditData(phone, North, "categories.json", s => s
                .Replace("\"Categories\": [\n    {", "\"Categories\": [\n    { \"Id\": \"imaging\", \"Localizations\": [ { \"Culture\": \"default\", \"Caption\": \"Imaging\" } ] },\n    {")
                .Replace("\"Hidden\": false,\n      \"Localizations\": [ { \"Culture\": \"default\", \"Caption\": \"Network\" }", "\"Hidden\": true,\n      \"Localizations\": [ { \"Culture\": \"default\", \"Caption\": \"Network\" }"));
            Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, 31 - registered.Elapsed.TotalSeconds)));
            phone.Do("tap Dashboard");
            phone.Do("tap Refresh");
            phone.Do("wait New categories of information are available");

            // The status bar entry opens the page, which shows the new category as NEW; seen, the entry goes.
            phone.Do("tap New categories of information are available");
            Assert.Contains("route: //categories", phone.Screen());
            Assert.Contains("  image: resource://PRIRADEX.bellatia.MobileClient.Images.new.svg", phone.Do("row Imaging"));
            Assert.DoesNotContain(phone.Do("row Network"), l => l.Contains("image:"));

            // The hidden category is still listed while subscribed; unticking it asks first, Cancel keeps it.
            phone.Do("check Network");
            Assert.Contains("alert message: Content from this category will not be accessible any more.", phone.Screen());
            phone.Do("tap Cancel");
            Assert.Contains("  checkbox: [x] Network", phone.Do("row Network"));
            phone.Do("check Network");
            phone.Do("tap Yes");
            WaitFor(phone, $"-{Network}");

            phone.Do("tap Dashboard");
            Assert.DoesNotContain("label: New categories of information are available", phone.Screen());
        }

        /// <summary>Registers with a code from the registrations page and waits until the group's categories and remarks are loaded.</summary>
        private static void Register(DeviceSession phone, string code, string group)
        {
            phone.Do("tap Add registration");
            phone.Do("tap Registration with code");
            phone.Do("type Registration with code " + code);
            phone.Do("tap Register");
            WaitFor(phone, $"GET /api/v2/remarkfiles/{group}.xml -> 200");
        }

        private static void EditData(DeviceSession phone, string group, string file, Func<string, string> edit)
        {
            var path = Path.Combine(phone.ServiceData, "remarkgroups", group, file);
            File.WriteAllText(path, edit(File.ReadAllText(path).ReplaceLineEndings("\n")));
        }

        private static void WaitFor(DeviceSession phone, string text)
        {
            for (var end = DateTime.UtcNow.AddSeconds(30); !phone.ServiceConsole.Contains(text); Thread.Sleep(100))
            {
                Assert.True(DateTime.UtcNow < end, "the web service did not show " + text);
            }
        }
    }

    /// <summary>Parsing the categorization hierarchy, on a database of its own.</summary>
    [Collection("DatabaseFactory")]
    public class CategorizationHierarchyParsingTests
    {
        [Fact]
        public async Task AHierarchyThatCannotBeParsedKeepsTheSubscriptions()
        {
            var database = new Database(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3"));
            DatabaseFactory.CurrentDatabase = () => database;
            await database.InitializeCache();
            var registrationId = Guid.NewGuid();
            await database.Categorizations.CategorySubscriptions.AddOrUpdateAsync("network", new CategorySubscription("network", registrationId, false, CategorySubscriptionSource.Manual));

            await Assert.ThrowsAnyAsync<Exception>(() => CategorizationHierarchyManager.Parse(registrationId, "{\"Categories\": ["));
            Assert.True(database.Categorizations.CategorySubscriptions.ContainsKey("network"));
        }
    }
}
