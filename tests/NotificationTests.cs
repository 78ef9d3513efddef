/*
 * Runs a device session against the web service and reads its state through text commands such as
 * alarms, notifications, hub and screen, polling with Until because alarms, notifications and hub
 * entries appear asynchronously. Remarks are added, changed or removed by rewriting group North's
 * remarks file in the service's data folder before a refresh, so each test registers with the code
 * for that group. Requests for remarks files are counted from the service console to tell whether
 * the app loaded anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using PRIRADEX.bellatia.MobileClient.Tests.Harness;
using Xunit;

namespace PRIRADEX.bellatia.MobileClient.Tests
{
    /// <summary>Reminders, push notifications, resume and offline on the device.</summary>
    public class NotificationTests
    {
        /// <summary>
        /// Path of group North's remarks file below the service's data folder; NorthFile joins it
        /// to ServiceData.
        /// </summary>
        private const string North = "remarkgroups/5b1d0c7e-0000-4000-8000-000000000001/remarks.xml";
        /// <summary>
        /// The tests send this broadcast to make an alarm go off on demand.
        /// </summary>
        private const string AlarmAction = "broadcast priradex.bellatia.mobileclient.REMARK_STATUS_CHANGED";

        [Fact]
        public void RemindersAreScheduledRungRescheduledAfterBootAndCancelled()
        {
            using var phone = new DeviceSession();
            // The first start is due within seconds of registering, the second stays two minutes
            // away, so one reminder fires during the test and the other survives the reboot.
            AddRemark(phone, "77777777-7777-7777-7777-777777777777", "Server restart", "now+8s");
            AddRemark(phone, "88888888-8888-8888-8888-888888888888", "Database upgrade", "now+2m");
            // Taken before registering, so the later alarm's time can be bounded: it must fall
            // between one and two and a half minutes after this instant.
            var registered = DateTime.Now;
            Register(phone);

            var alarms = Until(phone, "alarms", lines => lines.Count == 2);
            // One second past the eight-second start, so sleeping until then makes sure the first
            // remark has started before the reboot.
            var firstStarted = DateTime.Now.AddSeconds(9);
            // Alarm lines start with date and time; the second line is the later reminder, whose
            // time is parsed and range-checked.
            var later = DateTime.Parse(Regex.Match(alarms[1], @"^alarm: (\S+ \S+)").Groups[1].Value);
            Assert.InRange(later, registered.AddMinutes(1), registered.AddMinutes(2.5));

            // In the background the due reminder posts its notification, titled with the remark's reason.
            phone.Do("home");
            Assert.Single(Until(phone, "fire", lines => lines.Count > 0));
            Assert.StartsWith("notification: 1 Server restart | ", Until(phone, "notifications", lines => lines.Count > 0)[0]);

            // This id gives the generic title and text rather than a remark's reason, and replaces
            // the earlier notification under number 1.
            phone.Do(AlarmAction + " alarmId=99");
            Until(phone, "notifications", lines => lines.SequenceEqual(new[] { "notification: 1 PRIRADEX-bellatia | New information available" }));

            // A reboot schedules again only the reminder still to come.
            Thread.Sleep(Math.Max(0, (int)(firstStarted - DateTime.Now).TotalMilliseconds));
            phone.Do("boot");
            // After the reboot only the future reminder is scheduled, and its line must equal the
            // one from before.
            Assert.Equal(alarms[1], Until(phone, "alarms", lines => lines.Count == 1).Single());

            // In the foreground an alarm only flags new information.
            phone.Do("resume");
            Assert.DoesNotContain(phone.Screen(), l => l.Contains("New information available"));
            phone.Do(AlarmAction + " alarmId=99");
            phone.Do("wait New information available");
            // The foreground alarm changed the screen but posted nothing.
            Assert.Empty(phone.Do("notifications"));

            // A resolve message that is taken back takes its reminder with it.
            var resolved = "<resolveMessage displayDuration=\"120\"><startTime type=\"Utc\">now+1d</startTime><message><localization langid=\"default\">Done.</localization></message></resolveMessage>";
            // The resolve message is inserted right after the second remark's message text, inside
            // that remark.
            File.WriteAllText(NorthFile(phone), File.ReadAllText(NorthFile(phone)).Replace("Database upgrade.</localization></message>", "Database upgrade.</localization></message>" + resolved));
            // The served "now+8s" start of the first remark is due again, so it is reminded of again.
            phone.Do("tap Refresh");
            // Three alarms now; the last line is taken as the resolve message's reminder.
            var resolvedReminder = Until(phone, "alarms", lines => lines.Count == 3).Last();
            File.WriteAllText(NorthFile(phone), File.ReadAllText(NorthFile(phone)).Replace(resolved, ""));
            phone.Do("tap Refresh");
            Assert.DoesNotContain(resolvedReminder, Until(phone, "alarms", lines => lines.Count == 2));

            // Remarks gone from the file lose their reminders.
            File.WriteAllText(NorthFile(phone), Regex.Replace(File.ReadAllText(NorthFile(phone)), "<remark id=\"[78]{8}-.*?</remark>", ""));
            phone.Do("tap Refresh");
            Until(phone, "alarms", lines => lines.Count == 0);
        }

        [Fact]
        public void TokenIsRegisteredOnceAndPushOpensUnreadOnResume()
        {
            using var phone = new DeviceSession();
            phone.Do("token fcm-abc-1");
            // A token before any registration reaches no hub.
            Assert.Empty(phone.Do("hub"));

            Register(phone);
            var registration = Until(phone, "hub", lines => lines.Count == 1).Single();
            // One registration, its tag a 36-character id, its body carrying the English message
            // and the app title.
            Assert.Matches(@"MainTemplate token=fcm-abc-1 tags=\[[0-9a-f-]{36}\] body=\{""data"":\{""message"":""\$\(message_en\)"",""title"":""PRIRADEX-bellatia""", registration);

            phone.Do("token fcm-abc-1");
            // The same token again leaves the hub entry as it was.
            Assert.Equal(registration, phone.Do("hub").Single());
            phone.Do("token fcm-abc-2");
            // Waits until the single entry no longer holds the old token, so the new token
            // replaced it rather than being added.
            Assert.Contains("token=fcm-abc-2 ", Until(phone, "hub", lines => lines.Count == 1 && !lines[0].Contains("fcm-abc-1")).Single());

            // In the foreground a message only flags new information.
            Assert.DoesNotContain(phone.Screen(), l => l.Contains("New information available"));
            phone.Do("push message=Hello title=Note vibrate=false sound=false lightEnabled=false lightValue=");
            phone.Do("wait New information available");
            Assert.Empty(phone.Do("notifications"));

            phone.Do("home");
            // In the background each push posts a notification under number 1, replacing the
            // previous one.
            phone.Do("push message=\"Road A1 closed\" title=PRIRADEX-bellatia vibrate=true sound=false lightEnabled=true lightValue=FF0000");
            Until(phone, "notifications", lines => lines.Contains("notification: 1 PRIRADEX-bellatia | Road A1 closed"));
            // A message without light settings is still shown.
            phone.Do("push message=\"Road B2 closed\" title=PRIRADEX-bellatia vibrate=false sound=false");
            Until(phone, "notifications", lines => lines.Contains("notification: 1 PRIRADEX-bellatia | Road B2 closed"));
            phone.Do("resume");
            phone.Do("wait route: //remarks/unread");
        }

        [Fact]
        public void OfflineShowsTheNoticeAndSkipsLoadingUntilOnline()
        {
            using var phone = new DeviceSession();
            Register(phone);
            // Waits for at least two remarks file requests so loading has settled before the app
            // goes offline.
            Until(phone, "screen", lines => Requests(phone) >= 2);
            phone.Do("home");
            phone.Do("offline");
            var requests = Requests(phone);
            phone.Do("resume");
            phone.Do("wait seems to be offline");
            phone.Do("tap Refresh");
            // A refresh while offline must not reach the service.
            Assert.Equal(requests, Requests(phone));

            phone.Do("online");
            Until(phone, "screen", lines => !lines.Any(l => l.Contains("seems to be offline")));
            phone.Do("tap Refresh");
            Until(phone, "screen", lines => Requests(phone) > requests);
        }

        /// <summary>
        /// Counts every remarkfiles request the service has logged so far.
        /// </summary>
        private static int Requests(DeviceSession phone) => Regex.Matches(phone.ServiceConsole, "remarkfiles/").Count;

        private static string NorthFile(DeviceSession phone) => Path.Combine(phone.ServiceData, North);

        /// <summary>A remark of group North without categories, starting at START (e.g. now+2m).</summary>
        private static void AddRemark(DeviceSession phone, string id, string reason, string start)
        {
            var remark = $"<remark id=\"{id}\"><startTime type=\"Utc\" visible=\"true\">{start}</startTime><endTime type=\"Utc\" visible=\"true\">now+1d</endTime>"
                + "<confirmation affected=\"false\" displayed=\"false\" read=\"false\" />"
                + $"<reason><localization langid=\"default\">{reason}</localization></reason><message><localization langid=\"default\">{reason}.</localization></message></remark>";
            // The remark goes just before the closing tags, which must appear with exactly one
            // newline between them, or Replace finds nothing and no remark is added.
            File.WriteAllText(NorthFile(phone), File.ReadAllText(NorthFile(phone)).Replace("</remarks>\n</remarksFile>", remark + "</remarks>\n</remarksFile>"));
        }

        private static void Register(DeviceSession phone)
        {
            phone.Do("tap Let's go");
            phone.Do("tap Add registration");
            phone.Do("tap Registration with code");
            phone.Do("type \"Registration with code\" NORTH-WARD3");
            phone.Do("tap Register");
            phone.Do("wait Active / ongoing");
        }

        /// <summary>Repeats the command until its output satisfies the condition (at most 30 s).</summary>
        private static List<string> Until(DeviceSession phone, string command, Func<List<string>, bool> done)
        {
            // Polls every 200 ms; the deadline is checked after each try, so one last attempt runs
            // once 30 s have passed.
            for (var end = DateTime.Now.AddSeconds(30); ; Thread.Sleep(200))
            {
                var lines = phone.Do(command);
                if (done(lines))
                    return lines;
                if (DateTime.Now > end)
                    throw new TimeoutException($"{command}: {string.Join(Environment.NewLine, lines)}");
            }
        }
    }
}
