/*
 * Drives the app on a device session through the About page and the error view. The first test
 * reads the version name from the AndroidManifest.xml beside the test binaries and checks that the
 * About page shows it. It then taps each link and checks the ordered list of opened URLs and the
 * licence rows. The second test feeds managed restrictions from temporary JSON files to cause a
 * configuration error and then a directory error, sharing each by mail and tapping Retry.
 * Restrictions writes each JSON to its own temporary folder and returns the file path for the
 * device's restrictions command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PRIRADEX.bellatia.MobileClient.Tests.Harness;
using Xunit;

namespace PRIRADEX.bellatia.MobileClient.Tests
{
    /// <summary>About and licences; the error view with Retry and the mail to support.</summary>
    public class AboutAndErrorViewTests
    {
        [Fact]
        public void AboutShowsTheManifestVersionAndOpensLinksAndLicences()
        {
            // Manifest attributes live in the Android namespace, so versionName must be looked up
            // through it or Attribute finds nothing.
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var version = (string)XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root.Attribute(android + "versionName");

            using var phone = new DeviceSession();
            SettingsTests.Register(phone);
            phone.Do("tap About");
            Assert.Contains("label: " + version, phone.Screen());

            phone.Do("tap Documentation");
            phone.Do("tap Website");
            phone.Do("tap Privacy policy");
            // Only German has its own documentation.
            phone.Do("tap Language");
            phone.Do("tap Deutsch");
            phone.Do("tap Documentation");
            // The opened command lists every URL opened so far, in order, so indexes 0 to 3 match
            // the Documentation, Website, Privacy policy and German Documentation taps; only the
            // last one ends in lang=de.
            var opened = phone.Do("opened");
            // The documentation path keeps the first two version parts joined without a dot:
            // versionName 2.5.1 splits into 2, 5, 1, and Take(2) gives the key 25.
            var key = string.Concat(version.Split('.').Take(2));
            Assert.Equal($"opened: https://docs.vendor.example/display/_PK/AWSMC{key}/documentation?lang=en", opened[0]);
            Assert.Equal("opened: https://www.vendor.example/", opened[1]);
            Assert.Equal("opened: https://privacy.vendor.example/mobileClient/", opened[2]);
            Assert.Equal($"opened: https://docs.vendor.example/display/_PK/AWSMC{key}/documentation?lang=de", opened[3]);

            phone.Do("tap Licenses");
            // Each licence row reads as the name followed by " | " and more; keeping part 0 of the
            // split leaves only the name, so whole-string Contains checks match.
            var rows = phone.Screen().Where(l => l.StartsWith("row:")).Select(l => l.Split(" | ")[0]).ToList();
            Assert.Contains("row: AndroidX for Xamarin.Android", rows);
            Assert.Contains("row: Active Directory Authentication Library (ADAL) for .NET", rows);
            phone.Do("tap SQLite-net");
            // Last picks the URL opened by this tap, since the earlier links are still in the
            // list.
            Assert.Equal("opened: https://raw.githubusercontent.com/praeclarum/sqlite-net/master/LICENSE.txt", phone.Do("opened").Last());
        }

        [Fact]
        public void ConfigurationAndDirectoryErrorsShowTheirDetailsRetryAndMailThem()
        {
            // Added to the device's environment on top of the session's default variables.
            var signIn = new Dictionary<string, string> { ["BELLATIA_SIGNIN_ACCOUNT"] = "nurse@clinic.example" };
            using var phone = new DeviceSession(environment: signIn);
            phone.Do("tap Let's go");

            // Managed configuration leaves no way to register.
            phone.Do("restrictions " + Restrictions("{\"allowEmailRegistration\": false, \"allowCodeRegistration\": false}"));
            // With email and code registration both switched off, Add registration leads to the
            // error view rather than to a choice of registration kinds.
            phone.Do("tap Add registration");
            var error = phone.Screen();
            Assert.Contains("page: ErrorView", error);
            // The label holds the error title and its details in one line, so both parts are
            // checked on the same line.
            Assert.Contains(error, l => l.StartsWith("label: Configuration error: registration not possible") && l.Contains("Code registration available: False"));
            phone.Do("tap Share");
            // Assert.Single checks that exactly one activity was started and returns it as the
            // mail intent.
            var mail = Assert.Single(phone.Do("activities"));
            Assert.Contains("act=android.intent.action.SEND typ=message/rfc822", mail);
            Assert.Contains("android.intent.extra.SUBJECT=PRIRADEX-bellatia MobileClient: Error", mail);
            Assert.Contains("android.intent.extra.TEXT=Configuration error: registration not possible", mail);

            // Meanwhile an Intune registration arrives whose directory attributes cannot be loaded.
            phone.Do("restrictions " + Restrictions("{\"mdmApplicationId\": \"5d3c1f8e-1111-4222-8333-944455556666\", \"mdmRedirectUri\": \"msauth://app/redirect\", " +
                                                     "\"adEmail\": \"mail\", \"supportEmailAddress\": \"support@fleet.example\"}"));
            // Once the new restrictions allow an Intune registration, Retry leads back to the
            // registrations page.
            phone.Do("tap Retry");
            Assert.Contains("page: Registrations", phone.Screen());
            phone.Do("tap Microsoft Intune");
            // The directory error shows up only after a while, so the test waits for the error
            // view before reading the screen.
            phone.Do("wait page: ErrorView");
            Assert.Contains(phone.Screen(), l => l.StartsWith("label: Active directory error") && l.Contains("Email user attribute key: mail"));
            phone.Do("tap Share");
            // The activities log still holds the first mail, so Last takes the one for the
            // directory error.
            mail = phone.Do("activities").Last();
            // The supportEmailAddress from the restrictions becomes the mail's recipient.
            Assert.Contains("android.intent.extra.EMAIL=[support@fleet.example]", mail);
            Assert.Contains("Email user attribute key: mail", mail);
            phone.Do("tap Retry");
            Assert.Contains("page: Registrations", phone.Screen());
        }

        /// <summary>
        /// Each call makes a fresh temporary folder, so two restrictions files in one test never
        /// share a path.
        /// </summary>
        private static string Restrictions(string json)
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("bellatia-restrictions").FullName, "restrictions.json");
            File.WriteAllText(file, json);
            return file;
        }
    }
}
