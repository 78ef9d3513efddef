// The device program: plays Android's part for the app and no more. It finds the app's launcher
// activity ([Activity(MainLauncher = true)]) and launches it as Android does, keeps one main thread
// (MainLoop) and reads commands from standard input, one a line. Each command's output ends with a
// line "ok" or "error: ..."; "ready" is printed once the app has started. Usage:
//   Device [APP.dll]   (without an argument: the app assembly beside this program)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;
using Microsoft.AppCenter.Crashes;
using WindowsAzure.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Forms = Xamarin.Forms;

namespace PhoneDevice
{
    internal static class Program
    {
        #region Start

        private static readonly MainLoop Loop = new MainLoop();
        private static readonly List<string> Nothing = new List<string>();
        private static Type _activityType;
        private static Activity _activity;
        private static bool _foreground;

        private static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Loop.AfterEach = () => FormsPlatform.Current?.Update();
            MainThread.MainContext = Loop;
            try
            {
                _activityType = FindLauncherActivity(args.FirstOrDefault());
                Loop.Invoke(() =>
                {
                    Android.App.Application.Context ??= new Android.App.Application();
                    if (File.Exists(StoredRestrictions))
                    {
                        RestrictionsManager.SetApplicationRestrictions(ReadRestrictions(File.ReadAllText(StoredRestrictions)));
                    }

                    Launch();
                });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("crash: " + e);
                Console.WriteLine("error: the app did not start: " + e.GetBaseException().Message);
                return 1;
            }

            Loop.Settle();
            Console.WriteLine("ready");
            for (var line = Console.ReadLine(); line != null && line.Trim() != "quit"; line = Console.ReadLine())
            {
                var parts = line.Trim().Split(' ', 2);
                if (parts[0].Length == 0)
                {
                    continue;
                }

                try
                {
                    var argument = parts.Length > 1 ? parts[1].Trim() : "";
                    var output = parts[0] == "wait" ? Wait(argument) : Loop.Invoke(() => Run(parts[0], argument));
                    Loop.Settle();
                    output.ForEach(Console.WriteLine);
                    Console.WriteLine("ok");
                }
                catch (Exception e)
                {
                    Loop.Settle();
                    Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message.Replace('\n', ' '));
                }
            }

            Console.WriteLine("ok");
            return 0;
        }

        /// <summary>Loads the app (the given assembly, else those beside the program) and finds its launcher activity, as the manifest names it.</summary>
        private static Type FindLauncherActivity(string appPath)
        {
            var assemblies = appPath != null
                ? new[] { Assembly.LoadFrom(Path.GetFullPath(appPath)) }
                : Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Select(TryLoad).Where(a => a != null);
            return assemblies
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android"))
                .SelectMany(a => a.GetExportedTypes())
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no activity with [Activity(MainLauncher = true)] found in the app");
        }

        private static Assembly TryLoad(string path)
        {
            try
            {
                return Assembly.LoadFrom(path);
            }
            catch (BadImageFormatException)
            {
                return null;
            }
        }

        /// <summary>A new activity instance: created, started and resumed.</summary>
        private static void Launch()
        {
            _activity = (Activity)Activator.CreateInstance(_activityType);
            _activity.PerformCreate(null);
            _activity.PerformStart();
            _activity.PerformResume();
            _foreground = true;
        }

        #endregion

        #region Commands (on the main thread)

        private static List<string> Run(string command, string argument)
        {
            switch (command)
            {
                case "screen":
                    return ReadScreen().Lines.ToList();
                case "row":
                    var row = Screen.Find(ReadScreen().Items.Where(i => i.Kind == "row"), Required(argument, "row TEXT"), i => i.Texts) ?? throw new InvalidOperationException("no list row shows " + argument);
                    return row.Parts.SelectMany(p => p.Parts.Prepend(p)).Select(p => "  " + (p.Line ?? p.Kind + ": " + p.Text).ReplaceLineEndings(" ")).Prepend(row.Line.ReplaceLineEndings(" ")).ToList();
                case "tap":
                    return Tap(Required(argument, "tap TEXT"));
                case "swipe":
                    return Swipe(Required(argument, "swipe TEXT"));
                case "type":
                    return Fill("type FIELD TEXT", argument, "entry", (field, text) => ((Forms.IElementController)field).SetValueFromRenderer(Forms.InputView.TextProperty, text));
                case "pick":
                    return Fill("pick FIELD ITEM", argument, "picker", Pick);
                case "slide":
                    return Fill("slide FIELD VALUE", argument, "slider", (field, value) => ((Forms.IElementController)field).SetValueFromRenderer(Forms.Slider.ValueProperty, double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)));
                case "check":
                    var toggle = Screen.Find(ReadScreen().AllItems.Where(i => i.Kind == "checkbox" || i.Kind == "switch"), Required(argument, "check TEXT"), i => new[] { i.Text, i.Name });
                    return Act(toggle ?? throw new InvalidOperationException("no check box or switch beside " + argument), toggle.Tap);
                case "back":
                    return Back();
                case "pull":
                    return Pull();
                case "home":
                    if (_foreground)
                    {
                        _activity.PerformPause();
                        _activity.PerformStop();
                        _foreground = false;
                    }

                    return Nothing;
                case "resume":
                    return Resume();
                case "offline":
                case "online":
                    Connectivity.SetNetworkAccess(command == "online" ? NetworkAccess.Internet : NetworkAccess.None);
                    return Nothing;
                case "boot":
                    AlarmManager.Reboot();
                    Android.App.Application.Context.SendBroadcast(new Intent(Intent.ActionBootCompleted));
                    return Nothing;
                case "broadcast":
                    return Broadcast(Required(argument, "broadcast ACTION [key=value ...]"));
                case "alarms":
                    return AlarmManager.Alarms.Select(a => "alarm: " + a).ToList();
                case "fire":
                    return AlarmManager.Ring(argument != "all").Select(a => "fired: " + a).ToList();
                case "notifications":
                    return NotificationManager.Posted.Select(p => $"notification: {p.Id} {p.Notification.ContentTitle} | {p.Notification.ContentText}").ToList();
                case "opened":
                    return Launcher.OpenedUris.Select(u => "opened: " + u).ToList();
                case "activities":
                    return Context.StartedActivities.Select(i => ("activity: " + i).ReplaceLineEndings(" ")).ToList();
                case "crashes":
                    return Crashes.TrackedErrors.Select(e => $"tracked: {e.Exception.GetType().Name} {e.Exception.Message} {string.Join(" ", (e.Properties ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value))}".ReplaceLineEndings(" "))
                        .Prepend("crash reporting: " + (Crashes.IsEnabledAsync().Result ? "on" : "off")).ToList();
                case "hub":
                    return NotificationHub.Registrations.Select(r => $"registration: {r.RegistrationId} {r}").ToList();
                case "token":
                    return Delivered(FirebaseMessagingService.DeliverNewToken(Required(argument, "token T")));
                case "push":
                    var data = Words(argument).Select(w => w.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
                    return Delivered(FirebaseMessagingService.DeliverMessage(new RemoteMessage(data)));
                case "restrictions":
                    return Restrictions(Required(argument, "restrictions FILE"));
                default:
                    throw new InvalidOperationException("unknown command " + command);
            }
        }

        private static string Required(string argument, string usage) => argument.Length > 0 ? argument : throw new InvalidOperationException("usage: " + usage);

        private static List<string> Delivered(bool delivered) => delivered ? Nothing : throw new InvalidOperationException("the app declares no Firebase messaging service");

        private static Screen ReadScreen() => _foreground && FormsPlatform.Current != null ? new Screen(FormsPlatform.Current) : throw new InvalidOperationException("the app is not in the foreground");

        /// <summary>A disabled element takes no touch.</summary>
        private static List<string> Act(ScreenItem item, Action action)
        {
            if (item.Element is Forms.VisualElement { IsEnabled: false })
            {
                throw new InvalidOperationException($"{item.Kind} {item.Text} is disabled");
            }

            action();
            return Nothing;
        }

        /// <summary>An open dialog takes every tap; within a list row, a part with a tap of its own (a button, a tappable label) goes first.</summary>
        private static List<string> Tap(string text)
        {
            var items = ReadScreen().Items;
            var buttons = items.Where(i => i.Kind.EndsWith(" button")).ToList();
            var item = Screen.Find(buttons.Count > 0 ? buttons : items, text, i => i.Texts) ?? throw new InvalidOperationException("nothing on the screen shows " + text);
            var part = Screen.Find(item.Parts.SelectMany(p => p.Parts.Prepend(p)).Where(p => p.Tap != null && p.Kind != "row"), text, p => p.Texts);
            var target = part ?? item;
            return Act(target, target.Tap ?? throw new InvalidOperationException($"{item.Kind} {text} cannot be tapped"));
        }

        /// <summary>Swipes left across the item showing TEXT: the nearest view, the item itself or one holding it, that has a left swipe gesture recognizer.</summary>
        private static List<string> Swipe(string text)
        {
            var item = Screen.Find(ReadScreen().Items, text, i => i.Texts) ?? throw new InvalidOperationException("nothing on the screen shows " + text);
            for (var current = (item.Element as Forms.ViewCell)?.View ?? item.Element; current != null && !(current is Forms.Page); current = current.Parent)
            {
                var recognizers = (current as Forms.View)?.GestureRecognizers.OfType<Forms.SwipeGestureRecognizer>().Where(r => r.Direction.HasFlag(Forms.SwipeDirection.Left)).ToList();
                if (recognizers?.Count > 0)
                {
                    var view = (Forms.View)current;
                    return Act(item, () => recognizers.ForEach(r => r.SendSwiped(view, Forms.SwipeDirection.Left)));
                }
            }

            throw new InvalidOperationException($"{item.Kind} {text} cannot be swiped");
        }

        /// <summary>FIELD is the longest leading run of words (or a quoted string) naming a field by placeholder, title or name; the rest is the value.</summary>
        private static List<string> Fill(string usage, string argument, string kind, Action<Forms.Element, string> fill)
        {
            var fields = ReadScreen().AllItems.Where(i => i.Kind == kind).ToList();
            var words = Words(argument);
            for (var count = words.Count - 1; count >= 1; count--)
            {
                var field = Screen.Find(fields, string.Join(" ", words.Take(count)), i => new[] { i.Text, i.Name });
                if (field != null)
                {
                    return Act(field, () => fill(field.Element, string.Join(" ", words.Skip(count))));
                }
            }

            throw new InvalidOperationException("usage: " + usage + " (no such field on the screen)");
        }

        private static void Pick(Forms.Element element, string choice)
        {
            var picker = (Forms.Picker)element;
            var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => i == choice) ?? picker.Items.FirstOrDefault(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase)));
            ((Forms.IElementController)picker).SetValueFromRenderer(Forms.Picker.SelectedIndexProperty, index >= 0 ? index : throw new InvalidOperationException("the picker has no item " + choice));
        }

        /// <summary>Back closes an open dialog; otherwise the activity gets it, and a finishing activity is stopped and destroyed.</summary>
        private static List<string> Back()
        {
            var platform = FormsPlatform.Current;
            if (platform != null && platform.Dialogs.Count > 0)
            {
                platform.Answer(platform.Dialogs[platform.Dialogs.Count - 1], null);
                return Nothing;
            }

            _activity.OnBackPressed();
            if (!_activity.IsFinishing)
            {
                return Nothing;
            }

            Run("home", "");
            _activity.PerformDestroy();
            return new List<string> { "finished" };
        }

        /// <summary>
        /// Pull-to-refresh: the finger drags the shown list down, and its swipe-refresh layout tells the list;
        /// a shown RefreshView (the dashboard's) starts refreshing, which raises its Refreshing event and runs its command.
        /// </summary>
        private static List<string> Pull()
        {
            ReadScreen();
            var views = ((Forms.IElementController)FormsPlatform.Current.CurrentPage).Descendants().ToList();
            var refreshView = views.OfType<Forms.RefreshView>().FirstOrDefault(r => r.IsEnabled && FormsPlatform.IsVisible(r));
            if (refreshView != null)
            {
                refreshView.IsRefreshing = true;
                return Nothing;
            }

            var list = views.OfType<Forms.ListView>()
                .FirstOrDefault(l => l.IsPullToRefreshEnabled && l.IsEnabled && FormsPlatform.IsVisible(l)) ?? throw new InvalidOperationException("no list on the screen can be pulled to refresh");
            ((Forms.IListViewController)list).SendRefreshing();
            return Nothing;
        }

        /// <summary>Back to the app: the stopped activity restarts, a destroyed one is launched anew.</summary>
        private static List<string> Resume()
        {
            if (_activity.IsDestroyed)
            {
                Launch();
            }
            else if (!_foreground)
            {
                _activity.PerformRestart();
                _activity.PerformStart();
                _activity.PerformResume();
                _foreground = true;
            }

            return Nothing;
        }

        /// <summary>Where the device keeps the app restrictions between its runs, as Android keeps them for the app.</summary>
        private static string StoredRestrictions => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "restrictions.json");

        /// <summary>Managed configuration from a JSON file, kept for the next runs, then the change broadcast to registered receivers.</summary>
        private static List<string> Restrictions(string file)
        {
            var text = File.ReadAllText(file);
            RestrictionsManager.SetApplicationRestrictions(ReadRestrictions(text));
            Directory.CreateDirectory(Path.GetDirectoryName(StoredRestrictions));
            File.WriteAllText(StoredRestrictions, text);
            Android.App.Application.Context.SendBroadcast(new Intent(Intent.ActionApplicationRestrictionsChanged).AddFlags(ActivityFlags.ReceiverRegisteredOnly));
            return Nothing;
        }

        /// <summary>A JSON object as a bundle: booleans, integers, anything else as its text.</summary>
        private static Bundle ReadRestrictions(string text)
        {
            var bundle = new Bundle();
            using (var json = JsonDocument.Parse(text))
            {
                foreach (var property in json.RootElement.EnumerateObject())
                {
                    var value = property.Value;
                    if (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False)
                    {
                        bundle.PutBoolean(property.Name, value.GetBoolean());
                    }
                    else if (value.ValueKind == JsonValueKind.Number)
                    {
                        bundle.PutInt(property.Name, value.GetInt32());
                    }
                    else if (value.ValueKind != JsonValueKind.Null)
                    {
                        // JSON arrays and objects are kept as their JSON text, where Android
                        // managed configuration can also hold string arrays and nested bundles.
                        bundle.PutString(property.Name, value.ToString());
                    }
                }
            }

            return bundle;
        }

        /// <summary>An intent with the given action and extras (whole numbers as int, anything else as text) sent to the matching receivers, as `am broadcast` does.</summary>
        private static List<string> Broadcast(string argument)
        {
            var words = Words(argument);
            var intent = new Intent(words[0]);
            foreach (var pair in words.Skip(1).Select(w => w.Split('=', 2)))
            {
                var value = pair.Length > 1 ? pair[1] : "";
                // Whole numbers become int extras here just by how they look, where `am broadcast`
                // takes each extra's type from a flag such as --ei or --es.
                if (int.TryParse(value, out var number))
                {
                    intent.PutExtra(pair[0], number);
                }
                else
                {
                    intent.PutExtra(pair[0], value);
                }
            }

            Android.App.Application.Context.SendBroadcast(intent);
            return Nothing;
        }

        /// <summary>Splits on spaces; "double quotes" keep spaces (also inside key="a b").</summary>
        private static List<string> Words(string text) => Regex.Matches(text, "(?:\"[^\"]*\"|[^\\s\"])+").Select(m => m.Value.Replace("\"", "")).ToList();

        #endregion

        #region wait (off the main thread)

        /// <summary>Polls the screen every 100 ms for up to 30 s while the main loop runs.</summary>
        private static List<string> Wait(string text)
        {
            Required(text, "wait TEXT");
            for (var end = Environment.TickCount64 + 30000; Environment.TickCount64 < end; Thread.Sleep(100))
            {
                if (Loop.Invoke(() => _foreground && FormsPlatform.Current != null && ReadScreen().Lines.Any(l => l.Contains(text, StringComparison.OrdinalIgnoreCase))))
                {
                    return Nothing;
                }
            }

            throw new TimeoutException("the screen did not show " + text + " within 30 s");
        }

        #endregion
    }
}
