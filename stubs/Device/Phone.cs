// The phone: launches the app's MainLauncher activity on a main thread as Android does and carries out a person's (or a test's) commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CalraRen.Device
{
    public sealed class Phone : IDisposable
    {
        public const string DefaultApp = "CalraRen.Droid";

        readonly string app;
        readonly MainThreadLoop loop = MainThreadLoop.Main;
        readonly Instrumentation instrumentation = new Instrumentation();
        readonly List<string> errors = new List<string>();
        readonly List<Dictionary<string, object>> notifications = new List<Dictionary<string, object>>();
        bool asleep;
        Activity activity;

        public Phone(string app = DefaultApp)
        {
            this.app = app;
        }

        public bool Closed { get; private set; }

        // How long a command may keep the app busy before the phone takes the next one.
        public TimeSpan MaxSettle { get; set; } = TimeSpan.FromSeconds(30);

        public Activity Activity => activity;

        // Errors the app threw on its main thread, as a device log would show them.
        public IReadOnlyList<string> Errors => errors;

        public string Start()
        {
            var assembly = app.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? Assembly.LoadFrom(app) : Assembly.Load(app);
            var launcher = assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no [Activity(MainLauncher = true)] in " + assembly.GetName().Name);
            loop.UnhandledException += e =>
            {
                var text = e.GetType().Name + ": " + e.Message;
                errors.Add(text);
                Console.Error.WriteLine("app error: " + e);
            };
            loop.Start();
            HttpWatch.Start();
            // An Android app always has its data and documents folders, the documents inside its own data; the app and Forms write there.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Documents"));
            foreach (var folder in new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolder.MyDocuments })
            {
                Environment.GetFolderPath(folder, Environment.SpecialFolderOption.Create);
            }
            Act(() =>
            {
                foreach (var old in Dialogs.Pending.ToList())
                {
                    old.Answer(null);
                }
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current = new Plugin.FirebasePushNotification.PushNotificationImplementation();
                activity = (Activity)System.Activator.CreateInstance(launcher);
                // The intent is empty here. Android starts a launcher activity with an intent
                // whose action is MAIN and whose category is LAUNCHER, so code that checks them
                // finds neither.
                activity.Intent = new Intent();
                instrumentation.CallActivityOnCreate(activity, null);
                instrumentation.CallActivityOnStart(activity);
                instrumentation.CallActivityOnResume(activity);
            });
            return "started " + launcher.FullName;
        }

        public string Run(string command)
        {
            var line = command.Trim();
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "screen":
                        return OnMain(() => Screen.Render(activity)) + string.Concat(notifications.Select(n => "\nnotification " + System.Text.Json.JsonSerializer.Serialize(n)));
                    case "tap" when rest == "notification":
                        OpenNotification();
                        return "";
                    case "tap":
                        Act(() => Gestures.Tap(rest));
                        return "";
                    case "type":
                        Act(() => Gestures.Type(First(rest), After(rest)));
                        return "";
                    case "pick":
                        Act(() => Gestures.Pick(First(rest), After(rest)));
                        return "";
                    case "swipe":
                        var way = rest.LastIndexOf(' ');
                        Act(() => Gestures.Swipe(rest.Substring(0, Math.Max(way, 0)), rest.Substring(way + 1)));
                        return "";
                    case "answer":
                        Act(() => Answer(rest));
                        return "";
                    case "back":
                        Act(Back);
                        return "";
                    case "wait":
                        Thread.Sleep(int.Parse(rest, CultureInfo.InvariantCulture));
                        Settle();
                        return "";
                    case "camera":
                        var c = Numbers(rest, 3);
                        Act(() => Gestures.MoveCamera(c[0], c[1], (float)c[2]));
                        return "";
                    case "gps":
                        var g = Numbers(rest, 2);
                        Act(() =>
                        {
                            Xamarin.Essentials.Geolocation.SetLocation(g[0], g[1]);
                            Plugin.Geolocator.CrossGeolocator.SetPosition(g[0], g[1]);
                        });
                        return "";
                    case "photo":
                        var path = System.IO.Path.GetFullPath(rest);
                        if (!System.IO.File.Exists(path))
                        {
                            return "error: no file " + path;
                        }
                        Plugin.Media.CrossMedia.QueuePhoto(path);
                        return "";
                    case "push":
                        var data = Payload(rest);
                        Act(() => Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.ReceiveNotification(data));
                        notifications.Add(data);
                        return "";
                    case "network":
                        var on = rest == "on";
                        Act(() =>
                        {
                            Xamarin.Essentials.Connectivity.SetNetworkAccess(on ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None);
                            Plugin.Connectivity.CrossConnectivity.SetConnected(on);
                        });
                        return "";
                    case "sleep":
                        Act(() =>
                        {
                            instrumentation.CallActivityOnPause(activity);
                            instrumentation.CallActivityOnStop(activity);
                            asleep = true;
                        });
                        return "";
                    case "resume":
                        Act(() =>
                        {
                            // When a stopped activity comes back, Android calls OnRestart before
                            // OnStart. Here OnStart follows the earlier stop directly, and no
                            // OnRestart is called first.
                            instrumentation.CallActivityOnStart(activity);
                            instrumentation.CallActivityOnResume(activity);
                            asleep = false;
                        });
                        return "";
                    case "quit":
                        Dispose();
                        return "";
                    default:
                        return "error: unknown command '" + verb + "' (screen, tap, type, pick, swipe, answer, back, wait, gps, camera, photo, push, network, sleep, resume, quit)";
                }
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                return "error: " + e.Message;
            }
        }

        // A tapped notification opens the app with its data in the intent, as the push plugin's notifications do.
        void OpenNotification()
        {
            var data = notifications.LastOrDefault() ?? throw new InvalidOperationException("no notification");
            notifications.Remove(data);
            var extras = new Bundle();
            foreach (var pair in data)
            {
                extras.PutString(pair.Key, pair.Value?.ToString());
            }
            Act(() =>
            {
                // On Android, a stopped activity gets a new intent before it restarts and resumes,
                // so OnNewIntent comes ahead of OnResume. Here the order is reversed, and
                // OnRestart is skipped as in resume.
                if (asleep)
                {
                    instrumentation.CallActivityOnStart(activity);
                    instrumentation.CallActivityOnResume(activity);
                    asleep = false;
                }
                instrumentation.CallActivityOnNewIntent(activity, new Intent(extras));
            });
        }

        void Answer(string button)
        {
            var dialog = Dialogs.Pending.LastOrDefault() ?? throw new InvalidOperationException("no dialog is open");
            var match = dialog.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            if (match == null && dialog.Kind == "prompt")
            {
                dialog.Text = button;
                match = dialog.Buttons.Last();
            }
            if (match == null)
            {
                throw new InvalidOperationException("the dialog has no button '" + button + "' (" + string.Join(", ", dialog.Buttons) + ")");
            }
            dialog.Answer(match);
        }

        // Android's back key: it closes a dialog, then the top popup, then the top modal page, then goes back in the page.
        void Back()
        {
            var dialog = Dialogs.Pending.LastOrDefault();
            if (dialog != null)
            {
                dialog.Answer(null);
                return;
            }
            var overlay = AndroidPlatform.OverlayPages().LastOrDefault();
            if (overlay != null)
            {
                if (!overlay.SendBackButtonPressed())
                {
                    AndroidPlatform.CloseOverlay?.Invoke(overlay);
                }
                return;
            }
            var main = Xamarin.Forms.Application.Current?.MainPage;
            if (main != null && main.Navigation.ModalStack.Count > 0)
            {
                var modal = main.Navigation.ModalStack.Last();
                if (!modal.SendBackButtonPressed())
                {
                    main.Navigation.PopModalAsync();
                }
                return;
            }
            // When the back key finishes the activity, Android goes on to pause, stop and destroy
            // it. Here the phone only marks itself closed, and this method calls none of those
            // callbacks.
            activity.OnBackPressed();
            if (activity.IsFinishing)
            {
                Closed = true;
            }
        }

        // Runs an action on the main thread, then lets the app finish what it started.
        void Act(Action action)
        {
            if (Closed)
            {
                throw new InvalidOperationException("the app is closed");
            }
            var baseline = loop.PendingOperations;
            var dialogs = Dialogs.Shown;
            loop.Send(_ => action(), null);
            Settle(baseline, dialogs);
        }

        T OnMain<T>(Func<T> func)
        {
            T result = default;
            loop.Send(_ => result = func(), null);
            return result;
        }

        public void Settle()
        {
            Settle(loop.PendingOperations, Dialogs.Shown);
        }

        void Settle(int baseline, int dialogs)
        {
            var start = DateTime.UtcNow;
            while (DateTime.UtcNow - start < MaxSettle)
            {
                Thread.Sleep(20);
                if (!loop.IsQueueEmpty)
                {
                    continue;
                }
                if (HttpWatch.InFlight > 0)
                {
                    continue;
                }
                var quiet = DateTime.UtcNow - loop.LastWork;
                if (Dialogs.Shown != dialogs && quiet > TimeSpan.FromMilliseconds(50))
                {
                    return;
                }
                if (loop.PendingOperations <= baseline && quiet > TimeSpan.FromMilliseconds(150))
                {
                    return;
                }
                if (quiet > TimeSpan.FromSeconds(2))
                {
                    return;
                }
            }
        }

        // A push's data as Firebase hands it to Android: every value a string.
        static Dictionary<string, object> Payload(string json)
        {
            var data = new Dictionary<string, object>();
            using (var document = System.Text.Json.JsonDocument.Parse(json))
            {
                foreach (var property in document.RootElement.EnumerateObject())
                {
                    data[property.Name] = property.Value.ValueKind == System.Text.Json.JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                }
            }
            return data;
        }

        static string First(string text)
        {
            var space = text.IndexOf(' ');
            return space < 0 ? text : text.Substring(0, space);
        }

        static string After(string text)
        {
            var space = text.IndexOf(' ');
            return space < 0 ? "" : text.Substring(space + 1);
        }

        static double[] Numbers(string text, int count)
        {
            var parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != count)
            {
                throw new ArgumentException("expected " + count + " numbers");
            }
            return parts.Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
        }

        // The main thread stays for the next phone of this process, as Forms' state is process-wide.
        // Switching the phone off: the app's main thread stops.
        public void Dispose()
        {
            Closed = true;
            loop.Stop();
        }
    }
}
