/*
 * Drives device sessions against a web service to check that app restrictions, given as JSON,
 * change registrations, the add menu and settings, and parses a managed configuration directly
 * into a database of its own. Restrictions reach the device two ways: a restrictions.json left in
 * the data folder before a start, and the restrictions command that applies a file while the app
 * runs. Results are read from the device screen and from the service console, so several sessions
 * share one service to keep its state across restarts and between sign-ins. The parsing test
 * points the static database factory at a fresh temporary database and runs the parser twice
 * before checking what it stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Tests.Harness;
using PRIRADEX.bellatia.MobileClient.Themes.Models;
using Xunit;

namespace PRIRADEX.bellatia.MobileClient.Tests
{
    /// <summary>
    /// Managed configuration: app restrictions handed to the device, applied at
    /// start and on the change broadcast, and the Intune sign-in of a managed registration.
    /// </summary>
    public class ManagedConfigurationTests
    {
        /// <summary>
        /// The remark group id of North; the Intune test puts it into the listed registration and
        /// expects it again in the service console line that names the group the registration
        /// resolved to.
        /// </summary>
        private const string North = "5b1d0c7e-0000-4000-8000-000000000001";

        /// <summary>Applies a JSON object as the app restrictions through the device's command.</summary>
        private static void Restrict(DeviceSession phone, string json)
        {
            // The file lives in the session's own data folder, so sessions never share it; a later
            // call overwrites it, and the tests treat each object as the whole set of
            // restrictions.
            var file = Path.Combine(phone.DataFolder, "managed-configuration.json");
            File.WriteAllText(file, json);
            // The device reads the file when this command runs, so the file has to be fully
            // written first.
            phone.Do($"restrictions {file}");
        }

        /// <summary>
        /// One service, one data folder, three app starts: the first only passes the welcome page,
        /// the second starts with restrictions.json in place, the third shows what the stored
        /// settings do after another restart.
        /// </summary>
        [Fact]
        public void CodeRegistrationFromRestrictionsRegistersAtStartAndIsRemovedWithTheConfiguration()
        {
            // The web service outlives the phone's restarts; its own phone stays idle.
            using var service = new DeviceSession();
            // Declared outside the using block so the later sessions can reopen the same stored
            // state after the first session is disposed.
            string dataFolder;
            using (var phone = new DeviceSession(service: service))
            {
                phone.Do("tap Let's go");
                dataFolder = phone.DataFolder;
            }

            // The device management hands the restrictions over before the app starts again; the
            // device keeps them where it keeps them between runs.
            File.WriteAllText(Path.Combine(dataFolder, "restrictions.json"),
                "{\"code\":\"NORTH-WARD3\",\"defaultTheme\":1,\"defaultAppLanguage\":\"de\",\"historyOffset\":30}");
            // Passing the old folder restarts the app on its stored state, now with the
            // restrictions file present, so the code registration happens at start without any
            // tap.
            using (var phone = new DeviceSession(dataFolder, service))
            {
                phone.Do("wait route: //dashboard");
                // The service logs each registration with how it was made; this line shows the
                // code came from the restrictions alone.
                Assert.Contains("by code NORTH-WARD3", service.ServiceConsole);

                // A malformed list is logged and ignored; the code registration stays.
                Restrict(phone, "{\"code\":\"NORTH-WARD3\",\"defaultTheme\":1,\"defaultAppLanguage\":\"de\",\"codeRegistrations\":\"not json\"}");
                // The error log is reached through Settings and Extended; the assertion wants the
                // setting name and the id 533F on the same line.
                phone.Do("tap Settings");
                phone.Do("tap Extended");
                phone.Do("tap View error logs");
                Assert.Contains(phone.Screen(), line => line.Contains("Invalid value for managed configuration setting 'codeRegistrations'") && line.Contains("533F"));
                // No UNREGISTERED in the console means the bad list did not take away the code
                // registration that the same object still names.
                Assert.DoesNotContain("UNREGISTERED", service.ServiceConsole);
            }

            // The language takes effect on the next start, as the stored language always does.
            using (var phone = new DeviceSession(dataFolder, service))
            {
                phone.Do("wait route: //dashboard");
                phone.Do("tap Settings");
                phone.Do("tap Appearance and Language");
                var appearance = phone.Screen();
                // The language only shows now, on the restart after it was applied; Black is what
                // the earlier defaultTheme 1 is expected to show as.
                Assert.Contains("label: Deutsch", appearance);
                Assert.Contains("label: Black", appearance);

                // This object drops the code, so the registration it created is withdrawn: the app
                // reports the removal, falls back to the login route, and the service logs the
                // unregistration.
                Restrict(phone, "{\"defaultAppLanguage\":\"de\"}");
                phone.Do("wait All registrations removed.");
                phone.Do("tap OK");
                phone.Do("wait route: //login/loginRegistrations");
                Assert.Contains("UNREGISTERED", service.ServiceConsole);
            }
        }

        /// <summary>
        /// With mail disallowed the sheet keeps the code entry and loses every button whose text
        /// mentions mail; with both methods disallowed nothing is left to offer and the app shows a
        /// configuration error instead.
        /// </summary>
        [Fact]
        public void RegistrationMethodsFollowTheAllowSwitches()
        {
            using var phone = new DeviceSession();
            Restrict(phone, "{\"allowEmailRegistration\":false}");
            phone.Do("tap Let's go");
            phone.Do("tap Add registration");
            var sheet = phone.Screen();
            Assert.Contains("sheet button: Registration with code", sheet);
            Assert.DoesNotContain(sheet, line => line.StartsWith("sheet button:") && line.Contains("mail"));

            // Cancel closes the sheet so the next tap opens it again under the new restrictions.
            phone.Do("tap Cancel");
            Restrict(phone, "{\"allowEmailRegistration\":false,\"allowCodeRegistration\":false}");
            phone.Do("tap Add registration");
            Assert.Contains(phone.Screen(), line => line.Contains("Configuration error: registration not possible"));
        }

        [Fact]
        public void IntuneRegistrationsSignInAndRegisterTheManagedDevice()
        {
            // The listed Intune registration names its remark group (E9); the top-level one leaves
            // the group to the region choice of its e-mail domain (E8).
            var restrictions = "{\"mdmApplicationId\":\"66666666-2222-3333-4444-555555555555\",\"mdmRedirectUri\":\"msauth://app/redirect\",\"emailAddress\":\"nurse@clinic.example\"," +
                               "\"intuneRegistrations\":[{\"mdmApplicationId\":\"11111111-2222-3333-4444-555555555555\",\"mdmRedirectUri\":\"msauth://app/redirect\",\"remarkgroupId\":\"" + North + "\",\"emailAddress\":\"tech@lab.example\"}]}";
            // This session has no signed-in account, so the Intune sign-in cannot finish and the
            // registration stays incomplete.
            using var phone = new DeviceSession();
            Restrict(phone, restrictions);
            phone.Do("tap Let's go");
            phone.Do("tap lab.example");
            phone.Do("wait Your registration is incomplete");
            // Checking for REGISTERED also rules out UNREGISTERED, since one string contains the
            // other, so nothing at all was registered.
            Assert.DoesNotContain("REGISTERED", phone.ServiceConsole);

            // Reuses the first session's service and sets the account the sign-in returns,
            // matching the address of the listed registration.
            using var signedIn = new DeviceSession(service: phone, environment: new Dictionary<string, string> { ["BELLATIA_SIGNIN_ACCOUNT"] = "tech@lab.example" });
            Restrict(signedIn, restrictions);
            signedIn.Do("tap Let's go");
            signedIn.Do("tap lab.example");
            signedIn.Do("wait route: //dashboard");
            // The listed item names its remark group, so it registers straight into North without
            // a region page.
            Assert.Contains($"by managed tech@lab.example, region North -> remark group North ({North})", phone.ServiceConsole);

            signedIn.Do("tap Registrations");
            // The top-level registration names no group, so tapping it opens the region choice;
            // picking South registers the clinic address there.
            signedIn.Do("tap clinic.example");
            signedIn.Do("wait page: SelectRegion");
            signedIn.Do("pick Region South");
            signedIn.Do("tap Confirm");
            signedIn.Do("wait page: Registrations");
            Assert.Contains("by managed nurse@clinic.example, region South", phone.ServiceConsole);
        }

        [Fact]
        public void IntuneRegistrationReadsTheRemarkGroupAndEmailFromTheDirectoryUser()
        {
            // No remark group and no address: both come from the signed-in user's directory attributes.
            var restrictions = "{\"mdmApplicationId\":\"66666666-2222-3333-4444-555555555555\",\"mdmRedirectUri\":\"msauth://app/redirect\"," +
                               "\"adEmail\":\"mail\",\"adRemarkgroup\":\"extension_bellatia_remarkGroup\"}";
            // Each account gets its own session on the shared service, the same restrictions and
            // the Intune entry on the welcome page; the caller owns and disposes the returned
            // session.
            DeviceSession SignIn(DeviceSession service, string account)
            {
                var phone = new DeviceSession(service: service, environment: new Dictionary<string, string> { ["BELLATIA_SIGNIN_ACCOUNT"] = account });
                Restrict(phone, restrictions);
                phone.Do("tap Let's go");
                phone.Do("tap Microsoft Intune");
                return phone;
            }

            using var service = new DeviceSession();
            // An account the directory does not know ends on the error view with an active
            // directory error instead of registering.
            using (var unknown = SignIn(service, "nobody@clinic.example"))
            {
                unknown.Do("wait page: ErrorView");
                Assert.Contains(unknown.Screen(), l => l.StartsWith("label: Active directory error"));
            }

            // A remark group attribute (group East) registers through E9.
            using (var lead = SignIn(service, "ward.lead@clinic.example"))
            {
                // This account carries the remark group attribute, so the dashboard comes up
                // without any region choice.
                lead.Do("wait route: //dashboard");
                Assert.Contains("by managed ward.lead@clinic.example, region East -> remark group East", service.ServiceConsole);
            }

            // The e-mail attribute alone goes through E8 and the choice of its domain's regions.
            using var ana = SignIn(service, "ana.lopez@clinic.example");
            // With only the mail attribute the group is open, so the region page appears just as
            // in a mail registration.
            ana.Do("wait page: SelectRegion");
            ana.Do("pick Region South");
            ana.Do("tap Confirm");
            ana.Do("wait route: //dashboard");
            Assert.Contains("by managed ana.lopez@clinic.example, region South", service.ServiceConsole);
        }
    }

    /// <summary>The parsing rules of the shared library, on a database of its own.</summary>
    [Collection("DatabaseFactory")]
    public class ManagedConfigurationParsingTests
    {
        private const string North = "5b1d0c7e-0000-4000-8000-000000000001";

        [Fact]
        public async Task ParsingTakesOneTopLevelRegistrationReadsTheListsAndAdoptsOnTheNextPass()
        {
            // A new file in the temp folder named by a fresh Guid, so no state from other runs
            // leaks in; the xUnit collection keeps tests that set the static factory from running
            // in parallel.
            var database = new Database(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3"));
            // The parser takes no database argument while the assertions read this one, so the
            // factory must return it before Parse runs.
            DatabaseFactory.CurrentDatabase = () => database;
            await database.InitializeCache();
            // Set beforehand so the assertion below can show the configuration left the theme as
            // it was.
            database.ApplicationSettings.Theme = ThemeType.DarkBlue;

            // Code outranks the e-mail with remark group and the Intune settings beside it; an
            // empty list item and an Intune item without redirect address are dropped.
            var configuration = new DependencyServices.Models.ManagedConfiguration(
                "pt", string.Empty, 99, true, true, true, false, North, "tech@lab.example", string.Empty, "NORTH-WARD3", true, string.Empty,
                "11111111-2222-3333-4444-555555555555", "msauth://app/redirect", string.Empty, string.Empty, 30, string.Empty, string.Empty,
                "not json",
                "[{\"emailAddress\":\"nurse@clinic.example\",\"remarkgroupId\":\"5b1d0c7e-0000-4000-8000-000000000002\",\"historyOffset\":7},{}]",
                "[{\"mdmApplicationId\":\"11111111-2222-3333-4444-555555555555\",\"remarkgroupId\":\"" + North + "\",\"emailAddress\":\"tech@lab.example\"}]");
            // The second call runs on the state the first left; the assertions below find exactly
            // one registration per method, so the repeat adds no duplicates.
            await DependencyServices.ManagedConfiguration.Parse(configuration);
            await DependencyServices.ManagedConfiguration.Parse(configuration);

            // Ordering by method puts Mail before Code, as the next assertion checks, so index 0
            // is the mail item from the list and index 1 the code registration.
            var registrations = database.RemarkGroupRegistrations.Items.Values.OrderBy(registration => registration.RegistrationMethod).ToList();
            Assert.Equal(new[] { RegistrationMethod.Mail, RegistrationMethod.Code }, registrations.Select(registration => registration.RegistrationMethod));
            Assert.All(registrations, registration => Assert.Equal((RegistrationStatus.Pending, RegistrationSource.ManagedConfiguration), (registration.RegistrationStatus, registration.RegistrationSource)));
            Assert.Equal("NORTH-WARD3", database.RemarkGroupRegistrations.CodeRegistrations[registrations[1].RegistrationId].Code);
            Assert.Equal("nurse@clinic.example", database.RemarkGroupRegistrations.EmailRegistrations[registrations[0].RegistrationId].EmailAddress);
            // The mail item keeps its own historyOffset 7, while the code registration gets the
            // top-level 30.
            Assert.Equal(new[] { 7, 30 }, registrations.Select(registration => database.Remarks.Settings[registration.RegistrationId].HistoryExpirationOffset));

            // The "not json" argument is expected to leave an entry with id 533F in the error log,
            // while parsing goes on.
            Assert.Contains(database.ErrorLog.Items.Values, entry => entry.PriradexId == "533F");
            Assert.Equal("en", database.ApplicationSettings.ApplicationLanguage);
            Assert.Equal(ThemeType.DarkBlue, database.ApplicationSettings.Theme);
            // The code registration was still created above, so setting PreventRegistrationByCode
            // does not stop the configuration's own registrations.
            Assert.True(database.ApplicationSettings.Flags.HasFlag(ApplicationSettingsFlags.PreventRegistrationByCode));
            Assert.False(database.ApplicationSettings.Flags.HasFlag(ApplicationSettingsFlags.PreventRegistrationByMail));
        }
    }
}
