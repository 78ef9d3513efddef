/*
 * Drives registration flows on a device session against the web service and checks both the
 * screen, read as prefixed lines such as page:, label:, row: and route:, and the service console
 * and outbox. Helpers wrap the tap sequences for code and mail registration and for unregistering,
 * while WaitFor polls conditions that settle asynchronously. Token reads the verification code
 * from the service's outbox, and Countdown turns the retry label into seconds so the test can see
 * it fall.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PRIRADEX.bellatia.MobileClient.Tests.Harness;
using Xunit;

namespace PRIRADEX.bellatia.MobileClient.Tests
{
    /// <summary>
    /// Registration by e-mail (address, token, region), the registrations list, the details page
    /// and unregistering, run on the device against the web service.
    /// </summary>
    public class RegistrationTests
    {
        [Fact]
        public void MailRegistrationWithTokenAndRegionShowsTheDashboard()
        {
            using var phone = new DeviceSession();
            phone.Do("tap Let's go");
            phone.Do("tap Add registration");
            phone.Do("tap Email");

            // With the field empty the app stays on the page and shows the format message.
            phone.Do("tap Register");
            var empty = phone.Screen();
            Assert.Contains("page: EnterMail", empty);
            Assert.Contains("label: A valid mail address should follow the expected format. Please, try again.", empty);

            phone.Do("type Email nurse@clinic.example");
            phone.Do("tap Register");
            phone.Do("wait Complete registration");

            phone.Do("type Verification code WRONG9");
            phone.Do("tap Complete registration");
            phone.Do("wait Check the verification code");
            Assert.Contains("page: EnterVerificationToken", phone.Screen());

            // The token as the mail gives it, typed in lower case.
            phone.Do("type Verification code " + Token(phone).ToLowerInvariant());
            phone.Do("tap Complete registration");
            phone.Do("wait Please select your region");
            // The clinic domain offers two regions, so the picker appears before the registration
            // completes.
            Assert.Contains("picker: Region:  [North | South]", phone.Screen());

            phone.Do("pick Region South");
            phone.Do("tap Confirm");
            phone.Do("wait Active / ongoing");
            Assert.Contains("route: //dashboard", phone.Screen());
            // REGISTERED only appears once the region has been chosen.
            Assert.Contains("REGISTERED", phone.ServiceConsole);
            Assert.Contains("-> remark group South", phone.ServiceConsole);
        }

        [Fact]
        public void ListDetailsVerifyAndUnregisterDownToTheLoginPage()
        {
            using var phone = new DeviceSession();
            phone.Do("tap Let's go");
            RegisterWithCode(phone, "SOUTH-LAB");

            // A demo domain completes without a token.
            phone.Do("tap Registrations");
            phone.Do("tap Add registration");
            phone.Do("tap Email");
            phone.Do("type Email doc@demo.example");
            phone.Do("tap Register");
            phone.Do("wait Demo (demo.example)");
            // No MAIL line: the demo domain sends no verification mail.
            Assert.DoesNotContain("MAIL", phone.ServiceConsole);

            var list = phone.Screen().Where(line => line.StartsWith("row:")).ToList();
            Assert.Equal(2, list.Count);
            // The code is shown masked to its first three letters, so SOUTH-LAB becomes SOU***.
            Assert.Contains(list, row => row.StartsWith("row: South laboratory") && row.Contains("Method: Registration with code (SOU***)"));
            Assert.Contains(list, row => row.StartsWith("row: Demo (demo.example)") && row.Contains("Method: Email"));

            phone.Do("tap Demo (demo.example)");
            var details = phone.Screen();
            Assert.Contains("page: RegistrationDetails", details);
            Assert.Contains("label: doc@demo.example", details);
            Assert.Contains("button: Unregister", details);

            phone.Do("tap Last service synchronization");
            // The tap makes the app fetch the device from the service; WaitFor allows about ten
            // seconds for the GET to be logged.
            WaitFor(() => Regex.IsMatch(phone.ServiceConsole, @"GET /api/v2/client/devices/[0-9a-f-]{36} -> 200"));

            Unregister(phone);
            phone.Do("wait row:");
            Assert.Contains("route: //registrations", phone.Screen());
            // After the first unregister the list reloads with only the code registration left.
            Assert.Single(phone.Screen(), line => line.StartsWith("row:"));

            phone.Do("tap South laboratory");
            Unregister(phone);
            phone.Do("wait Add registration");
            var login = phone.Screen();
            Assert.Contains("route: //login/loginRegistrations", login);
            Assert.DoesNotContain(login, line => line.StartsWith("row:"));
            // Both unregistrations were logged, and removing the last one returned the app to the
            // login route.
            Assert.Equal(2, Regex.Matches(phone.ServiceConsole, "UNREGISTERED").Count);
        }

        [Fact]
        public void MailRegistrationRefusalsShowTheirMessagesAndDeleteRemovesThePending()
        {
            using var phone = new DeviceSession();
            phone.Do("tap Let's go");
            RegisterWithCode(phone, "NORTH-WARD3");
            phone.Do("tap Registrations");

            // The demo domain takes the North group, which the code registration already holds.
            StartMail(phone, "doc@demo.example");
            // The refusal keeps the user on the address page, so back returns to the list.
            phone.Do("wait The information group is already registered.");
            Assert.Contains("page: EnterMail", phone.Screen());
            phone.Do("back");

            StartMail(phone, "blocked@clinic.example");
            phone.Do("wait Your email address has been blocked");
            phone.Do("back");

            StartMail(phone, "tech@clinic.example");
            phone.Do("wait Complete registration");
            // Each wrong code is awaited until the service has logged that many PUTs answered with
            // a 4xx status, so attempts never overlap; after the third the app shows the
            // too-many-tries message.
            for (var attempt = 1; attempt <= 3; attempt++)
            {
                phone.Do("type Verification code WRONG" + attempt);
                phone.Do("tap Complete registration");
                WaitFor(() => Regex.Matches(phone.ServiceConsole, @"HTTP +PUT /api/v2/client/devices/\S+ -> 4").Count == attempt);
            }
            phone.Do("wait You have tried too many times");
            // Two readings 2.5 s apart show the countdown is running, not just printed once.
            var first = Countdown(phone);
            System.Threading.Thread.Sleep(2500);
            Assert.True(Countdown(phone) < first, "the Retry-After countdown runs");

            // The delete toolbar item removes the pending registration.
            phone.Do("tap icon:F1C0");
            phone.Do("tap Yes");
            phone.Do("wait Add registration");
            // Left: the code registration and the pending demo and blocked ones.
            var list = phone.Screen().Where(line => line.StartsWith("row:")).ToList();
            // Exactly one clinic.example row remains, so the pending tech address was deleted and
            // the blocked one kept.
            Assert.Equal(3, list.Count);
            Assert.Single(list, row => row.StartsWith("row: clinic.example"));
            Assert.Contains(list, row => row.StartsWith("row: Ward 3 tablets"));
        }

        [Fact]
        public void RegistrationTheServiceNoLongerKnowsIsRemovedWithItsNotice()
        {
            string dataFolder;
            using (var phone = new DeviceSession())
            {
                phone.Do("tap Let's go");
                RegisterWithCode(phone, "NORTH-WARD3");
                // Kept so a second session can start on the stored registration.
                dataFolder = phone.DataFolder;
            }

            // A new web service has forgotten every registration.
            using var again = new DeviceSession(dataFolder);
            again.Do("tap Registrations");
            again.Do("tap Ward 3 tablets");
            again.Do("tap Last service synchronization");
            // Syncing with a service that no longer knows the registration removes it, and the
            // notice has to be confirmed.
            again.Do("wait All registrations removed.");
            again.Do("tap OK");
            again.Do("wait Add registration");
            Assert.Contains("route: //login/loginRegistrations", again.Screen());
        }

        [Fact]
        public void AddMenuOffersWhatManagedConfigurationAllows()
        {
            using var phone = new DeviceSession();
            phone.Do("tap Let's go");

            var noMail = Path.Combine(phone.DataFolder, "no-mail.json");
            File.WriteAllText(noMail, "{\"allowEmailRegistration\": false}");
            phone.Do("restrictions " + noMail);
            phone.Do("tap Add registration");
            var sheet = phone.Screen().Where(line => line.StartsWith("sheet button:")).ToList();
            // Only the code method and Cancel remain, in this order.
            Assert.Equal(new List<string> { "sheet button: Registration with code", "sheet button: Cancel" }, sheet);
            phone.Do("tap Cancel");

            var none = Path.Combine(phone.DataFolder, "none.json");
            File.WriteAllText(none, "{\"allowEmailRegistration\": false, \"allowCodeRegistration\": false}");
            phone.Do("restrictions " + none);
            phone.Do("tap Add registration");
            var error = phone.Screen();
            // With both methods disallowed the tap leads to the error view instead of the sheet.
            Assert.Contains("page: ErrorView", error);
            Assert.Contains(error, line => line.Contains("Configuration error: registration not possible"));
        }

        private static void RegisterWithCode(DeviceSession phone, string code)
        {
            phone.Do("tap Add registration");
            phone.Do("tap Registration with code");
            phone.Do("type Registration with code " + code);
            phone.Do("tap Register");
            phone.Do("wait Active / ongoing");
        }

        private static void StartMail(DeviceSession phone, string address)
        {
            phone.Do("tap Add registration");
            phone.Do("tap Email");
            phone.Do("type Email " + address);
            phone.Do("tap Register");
        }

        private static void Unregister(DeviceSession phone)
        {
            phone.Do("tap Unregister");
            phone.Do("tap Yes");
        }

        private static void WaitFor(System.Func<bool> condition)
        {
            // At most 100 checks 100 ms apart, about ten seconds; the final assertion checks once
            // more, so a success that arrives late still passes.
            for (var i = 0; i < 100 && !condition(); i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>The token of the last verification mail in the web service's outbox.</summary>
        private static string Token(DeviceSession phone)
            => Regex.Matches(File.ReadAllText(Path.Combine(phone.ServiceData, "outbox.txt")), @"verification code is (\w+)\.").Last().Groups[1].Value;

        /// <summary>The seconds the error label's countdown still shows.</summary>
        private static int Countdown(DeviceSession phone)
        {
            // Finds the first line with a (h:mm:ss) countdown; the hours group is not used, so the
            // result is minutes times 60 plus seconds, e.g. (0:01:05) gives 65.
            var match = phone.Screen().Select(line => Regex.Match(line, @"\((\d+):(\d\d):(\d\d)\)")).First(m => m.Success);
            return int.Parse(match.Groups[2].Value) * 60 + int.Parse(match.Groups[3].Value);
        }
    }
}
