// Stands in for an Android phone running one app (Mono.Android's device side): launcher, UI thread, activity stack, sensor, clock, screen.
//
// The app's assembly is started as Android would start it: its [Application] class, then its MainLauncher [Activity].
//   var phone = Phone.Launch(typeof(MentalAid.Application).Assembly,
//                            new PhoneSettings { DataFolder = dir, Locale = "da-DK", ManualClock = true });
// Everything the app does runs on the phone's one UI thread (a queue, like Android's main looper); the calls below
// post to it and return once the app is idle again:
//   phone.Screen            the top screen's texts, one line per view ("# title", "[button]", "<image>", "* checked row")
//   phone.Tap("text")       taps the shown view with that text (or its clickable parent / list row); TapId(id) by view id
//   phone.TapNavigation()   the toolbar's navigation button; Back(); Home() and Reopen() pause and resume the top activity
//   phone.Swipe(true)       swipes the shown ViewPager to its next page (false: previous)
//   phone.Turn(270)         turns the phone: the orientation sensor reports that many degrees
//   phone.AdvanceTime(t)    with ManualClock, moves the device clock (media playback) on by t
//   phone.Intents           intents the app sent to other apps (links, mail, phone); phone.NowPlaying: the playing asset
//   phone.HandOn("share …") records what the app's libraries hand to other apps besides intents (share sheet, clipboard)
//   phone.Run(() => ...)    runs code on the UI thread (e.g. to read TopActivity)
// `dotnet run --project <app>` (through Android.targets) calls RunConsole: it starts the app, prints the screen and reads
// commands (tap <text>, id <name>, nav, back, swipe, turn <degrees>, home, reopen, wait <seconds>) from standard input;
// after each it prints what the app handed to other apps meanwhile ("-> VIEW https://…").
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Emulator
{
    public class PhoneSettings
    {
        /// <summary>The app's private data (shared_prefs); default $ANDROID_DATA or a temp folder per app.</summary>
        public string DataFolder;
        /// <summary>The device language, e.g. "da-DK"; default the current culture.</summary>
        public string Locale;
        /// <summary>Device timers (media playback) run only on AdvanceTime.</summary>
        public bool ManualClock;
        /// <summary>The folder holding Resources/ and Assets/; default the one the app's build names.</summary>
        public string AppFolder;
        public int SdkLevel = 30;
    }

    public sealed class Phone : IDisposable
    {
        public static Phone Current { get; private set; }

        readonly BlockingCollection<Action> mQueue = new BlockingCollection<Action>();
        readonly Thread mUiThread;
        readonly List<Activity> mStack = new List<Activity>();
        readonly List<Intent> mIntents = new List<Intent>();
        readonly List<string> mHandedOn = new List<string>();
        readonly List<OrientationEventListener> mListeners = new List<OrientationEventListener>();
        readonly List<(DateTime Due, long Seq, Action Action, DeviceTimer Timer)> mTimers = new List<(DateTime, long, Action, DeviceTimer)>();
        Exception mCrash;
        DateTime mNow = new DateTime(2020, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        long mSeq;

        public Assembly AppAssembly { get; }
        public PhoneSettings Settings { get; }
        public string AppFolder { get; }
        public string DataFolder { get; }
        public CultureInfo Locale { get; }
        public int Orientation { get; private set; }
        public Android.App.Application Application { get; private set; }
        internal ResourceTable Res { get; }
        /// <summary>The media player the speaker is playing now.</summary>
        internal Android.Media.MediaPlayer Speaker;
        internal Android.Content.Res.Resources Resources { get; }

        Phone(Assembly app, PhoneSettings settings)
        {
            AppAssembly = app;
            Settings = settings;
            AppFolder = settings.AppFolder ?? app.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "Android.AppFolder")?.Value ?? AppContext.BaseDirectory;
            DataFolder = settings.DataFolder ?? Environment.GetEnvironmentVariable("ANDROID_DATA")
                ?? Path.Combine(Path.GetTempPath(), "android-data", app.GetName().Name);
            Directory.CreateDirectory(DataFolder);
            Locale = settings.Locale != null ? CultureInfo.GetCultureInfo(settings.Locale) : CultureInfo.CurrentCulture;
            Res = new ResourceTable(app, AppFolder);
            Resources = new Android.Content.Res.Resources(this);
            Resources.Configuration.Locale = new Java.Util.Locale(Locale.TwoLetterISOLanguageName, Locale.Name.Contains('-') ? new RegionInfo(Locale.Name).TwoLetterISORegionName : "");
            mUiThread = new Thread(Loop) { IsBackground = true, Name = "main", CurrentCulture = Locale, CurrentUICulture = Locale };
            mUiThread.Start();
        }

        /// <summary>Starts the app on a new phone: its [Application] class, then its MainLauncher activity.</summary>
        public static Phone Launch(Assembly app, PhoneSettings settings = null)
        {
            Current?.Dispose();
            var phone = Current = new Phone(app, settings ?? new PhoneSettings());
            phone.Run(phone.StartApp);
            return phone;
        }

        void StartApp()
        {
            var appType = AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            Application = appType == null ? new Android.App.Application()
                : (Android.App.Application)(appType.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }) != null
                    ? Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer)
                    : Activator.CreateInstance(appType, true));
            Application.OnCreate();
            var launcher = AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("the app has no [Activity(MainLauncher = true)]");
            Application.StartActivity(new Intent(Application, launcher).AddFlags(ActivityFlags.NewTask));
        }

        // ---- the UI thread ----

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            foreach (var action in mQueue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { mCrash ??= e; Console.Error.WriteLine("app crashed: " + e); }
            }
        }

        public bool IsUiThread => Thread.CurrentThread == mUiThread;

        public void Post(Action action) => mQueue.Add(action);

        /// <summary>Runs the function on the UI thread, then waits until the app is idle.</summary>
        public T Run<T>(Func<T> func)
        {
            if (IsUiThread) return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            Idle();
            return result;
        }

        public void Run(Action action) => Run<object>(() => { action(); return null; });

        /// <summary>Waits until the UI queue is empty; rethrows a crash of the app.</summary>
        public void Idle()
        {
            if (IsUiThread) return;
            for (var empty = false; !empty;)
            {
                using var done = new ManualResetEventSlim();
                Post(() => { empty = mQueue.Count == 0; done.Set(); });
                done.Wait();
            }
            if (mCrash != null) throw new InvalidOperationException("the app crashed", mCrash);
        }

        class UiContext : SynchronizationContext
        {
            readonly Phone mPhone;
            public UiContext(Phone phone) { mPhone = phone; }
            public override void Post(SendOrPostCallback d, object state)
            {
                // A switched-off phone's app is gone: work still coming back to its UI thread ends with it.
                if (!mPhone.mQueue.IsAddingCompleted) try { mPhone.Post(() => d(state)); } catch (InvalidOperationException) { }
            }
            public override void Send(SendOrPostCallback d, object state) => mPhone.Run(() => d(state));
        }

        // ---- the clock ----

        public DateTime Now => Settings.ManualClock ? mNow : DateTime.UtcNow;

        internal DeviceTimer Schedule(TimeSpan delay, Action action)
        {
            var timer = new DeviceTimer();
            if (Settings.ManualClock)
                lock (mTimers) mTimers.Add((mNow + delay, mSeq++, action, timer));
            else
                timer.Real = new Timer(_ => { if (!timer.Cancelled) Post(action); }, null, delay, Timeout.InfiniteTimeSpan);
            return timer;
        }

        /// <summary>Moves the manual clock on, running the device timers that fall due on the UI thread.</summary>
        public void AdvanceTime(TimeSpan span)
        {
            var end = mNow + span;
            while (true)
            {
                (DateTime Due, long Seq, Action Action, DeviceTimer Timer) next;
                lock (mTimers)
                {
                    mTimers.RemoveAll(t => t.Timer.Cancelled);
                    next = mTimers.Where(t => t.Due <= end).OrderBy(t => t.Due).ThenBy(t => t.Seq).FirstOrDefault();
                    if (next.Action == null) break;
                    mTimers.Remove(next);
                }
                mNow = next.Due;
                Run(next.Action);
            }
            mNow = end;
            Idle();
        }

        // ---- the activity stack ----

        public Activity TopActivity => Run(() => mStack.LastOrDefault());
        public IReadOnlyList<Activity> Activities => Run(() => mStack.ToList());
        public IReadOnlyList<Intent> Intents => Run(() => mIntents.ToList());
        public string NowPlaying => Run(() => Speaker?.Path is string p ? Path.GetRelativePath(Path.Combine(AppFolder, "Assets"), p).Replace('\\', '/') : null);

        internal void StartActivity(Intent intent) => Post(() => DoStart(intent));

        /// <summary>Records what the app handed to another app, as the console prints it: "VIEW https://…", "share …".</summary>
        public void HandOn(string what)
        {
            lock (mHandedOn) mHandedOn.Add(what);
        }

        void DoStart(Intent intent)
        {
            if (intent.ComponentType == null)
            {
                // No activity of this app: the intent goes to another app (browser, mail, dialer).
                mIntents.Add(intent);
                HandOn(intent.Action.Substring(intent.Action.LastIndexOf('.') + 1) + " " + intent.DataString);
                return;
            }
            var attribute = intent.ComponentType.GetCustomAttribute<ActivityAttribute>()
                ?? throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.ComponentType.FullName + "; have you declared this activity?");
            var flags = intent.Flags;
            var previous = mStack.LastOrDefault();
            var existing = mStack.LastOrDefault(a => a.GetType() == intent.ComponentType);
            if (flags.HasFlag(ActivityFlags.NewTask) && flags.HasFlag(ActivityFlags.ClearTask))
            {
                previous?.PerformPause();
                foreach (var a in mStack.AsEnumerable().Reverse().ToList()) Destroy(a);
            }
            else if (flags.HasFlag(ActivityFlags.ClearTop) && existing != null)
            {
                previous?.PerformPause();
                foreach (var a in mStack.Skip(mStack.IndexOf(existing)).Reverse().ToList()) Destroy(a);
            }
            else if (flags.HasFlag(ActivityFlags.ReorderToFront) && existing != null)
            {
                if (existing == previous) return;
                previous.PerformPause();
                mStack.Remove(existing);
                mStack.Add(existing);
                existing.Intent = intent;
                existing.PerformResume();
                Leave(previous);
                return;
            }
            else previous?.PerformPause();

            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Attach(intent, attribute);
            mStack.Add(activity);
            activity.PerformCreate();
            if (previous != null && mStack.Contains(previous)) Leave(previous);
        }

        void Leave(Activity previous)
        {
            if (previous.NoHistory) Destroy(previous);
            else previous.PerformStop();
        }

        void Destroy(Activity activity)
        {
            activity.PerformPause();
            activity.PerformStop();
            mStack.Remove(activity);
            activity.PerformDestroy();
        }

        internal void Finish(Activity activity) => Post(() =>
        {
            if (!mStack.Contains(activity)) return;
            var wasTop = mStack.Last() == activity;
            Destroy(activity);
            if (wasTop) mStack.LastOrDefault()?.PerformRestart();
        });

        public void Back() => Run(() => mStack.LastOrDefault()?.OnBackPressed());
        public void Home() => Run(() => { var top = mStack.LastOrDefault(); top?.PerformPause(); top?.PerformStop(); });
        public void Reopen() => Run(() => mStack.LastOrDefault()?.PerformRestart());

        // ---- the orientation sensor ----

        internal void Enable(OrientationEventListener listener)
        {
            if (mListeners.Contains(listener)) return;
            mListeners.Add(listener);
            // A newly enabled listener gets the current reading soon after.
            Post(() => { if (mListeners.Contains(listener)) listener.OnOrientationChanged(Orientation); });
        }

        internal void Disable(OrientationEventListener listener) => mListeners.Remove(listener);

        /// <summary>Turns the phone: the sensor reports this many degrees clockwise from its natural top.</summary>
        public void Turn(int degrees) => Run(() =>
        {
            Orientation = degrees;
            foreach (var l in mListeners.ToList()) if (mListeners.Contains(l)) l.OnOrientationChanged(degrees);
        });

        // ---- the screen and touch ----

        public string Screen => Run(() =>
        {
            var lines = new List<string>();
            mStack.LastOrDefault()?.Window.DecorView.Describe(lines);
            return string.Join("\n", lines);
        });

        public T FindView<T>(int id) where T : View => Run(() => mStack.Last().FindViewById<T>(id));

        /// <summary>Taps the view whose whole text reads so, else the one with a line that reads so as a terminal shows it
        /// (icon-font glyphs, private-use characters, show as nothing).</summary>
        public void Tap(string text) => Run(() => Click(Touchable().FirstOrDefault(v => v.ShownText?.Trim() == text)
            ?? Touchable().FirstOrDefault(v => v.ShownText?.Split('\n').Any(line =>
                string.Concat(line.Where(c => char.GetUnicodeCategory(c) != UnicodeCategory.PrivateUse)).Trim() == text) == true)
            ?? throw new InvalidOperationException("no shown view reads '" + text + "' on this screen:\n" + Screen)));

        public void TapId(int id) => Run(() => Click(Touchable().FirstOrDefault(v => v.Id == id)
            ?? throw new InvalidOperationException("no shown view has the id " + Res.NameOf(id) + " on this screen:\n" + Screen)));

        public void TapNavigation() => Run(() => (Touchable().OfType<Android.Support.V7.Widget.Toolbar>().FirstOrDefault()
            ?? throw new InvalidOperationException("no toolbar on this screen")).NavigationClick());

        public void Swipe(bool toNext) => Run(() =>
        {
            var pager = Touchable().OfType<Android.Support.V4.View.ViewPager>().FirstOrDefault()
                ?? throw new InvalidOperationException("nothing to swipe on this screen");
            pager.SwipeTo(pager.CurrentItem + (toNext ? 1 : -1));
        });

        /// <summary>The shown views a finger can reach, in screen order; an open drawer covers the rest.</summary>
        IEnumerable<View> Touchable()
        {
            var root = mStack.LastOrDefault()?.Window.DecorView;
            if (root == null) return Enumerable.Empty<View>();
            var all = root.ShownViews().ToList();
            var drawer = all.OfType<Android.Support.V4.Widget.DrawerLayout>().Select(d => d.OpenDrawerView).FirstOrDefault(d => d != null);
            return drawer == null ? all : drawer.ShownViews();
        }

        static void Click(View view)
        {
            for (var v = view; v != null; v = v.Parent)
            {
                if (v.Parent is Android.Widget.AdapterView list)
                {
                    list.PerformItemClick(v, list.IndexOfChild(v));
                    return;
                }
                if (v.PerformClick()) return;
            }
        }

        public void Dispose()
        {
            if (Current == this) Current = null;
            mQueue.CompleteAdding();
        }

        // ---- dotnet run ----

        public static void RunConsole(Assembly app, string[] args)
        {
            var phone = Launch(app);
            Console.WriteLine(phone.Screen);
            var handedOn = 0;
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var (verb, rest) = (line.Split(' ', 2)[0], line.Contains(' ') ? line.Split(' ', 2)[1] : "");
                try
                {
                    switch (verb)
                    {
                        case "tap": phone.Tap(rest); break;
                        case "id": phone.TapId(phone.Res.IdOf("Id", rest)); break;
                        case "nav": phone.TapNavigation(); break;
                        case "back": phone.Back(); break;
                        case "swipe": phone.Swipe(rest != "back"); break;
                        case "turn": phone.Turn(int.Parse(rest)); break;
                        case "home": phone.Home(); break;
                        case "reopen": phone.Reopen(); break;
                        case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture))); phone.Idle(); break;
                        default: Console.WriteLine("commands: tap <text>, id <view id>, nav, back, swipe [back], turn <degrees>, home, reopen, wait <seconds>"); continue;
                    }
                }
                catch (InvalidOperationException e) { Console.WriteLine(e.Message); continue; }
                Console.WriteLine("----");
                Console.WriteLine(phone.Screen);
                lock (phone.mHandedOn)
                {
                    foreach (var what in phone.mHandedOn.Skip(handedOn)) Console.WriteLine("-> " + what);
                    handedOn = phone.mHandedOn.Count;
                }
                if (phone.Activities.Count == 0) break;
            }
        }
    }

    internal sealed class DeviceTimer
    {
        public bool Cancelled;
        public Timer Real;
        public void Cancel() { Cancelled = true; Real?.Dispose(); }
    }

    /// <summary>The app's resources: the ids its generated Resource class holds, and the values in Resources/values*.</summary>
    internal sealed class ResourceTable
    {
        readonly Dictionary<(string Kind, string Name), int> mIds = new Dictionary<(string, string), int>();
        readonly Dictionary<int, (string Kind, string Name)> mNames = new Dictionary<int, (string, string)>();
        readonly Dictionary<(string Folder, string Name), string> mValues = new Dictionary<(string, string), string>();
        public string Folder { get; }

        public ResourceTable(Assembly app, string appFolder)
        {
            Folder = Path.Combine(appFolder, "Resources");
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (var kind in resource?.GetNestedTypes() ?? Type.EmptyTypes)
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetValue(null);
                    mIds[(kind.Name, field.Name)] = id;
                    mNames[id] = (kind.Name, field.Name);
                }
            if (!Directory.Exists(Folder)) return;
            foreach (var dir in Directory.GetDirectories(Folder, "values*"))
                foreach (var file in Directory.GetFiles(dir, "*.xml"))
                    foreach (var e in XDocument.Load(file).Root.Elements())
                        mValues[(Path.GetFileName(dir), e.Name.LocalName + "/" + (string)e.Attribute("name"))] = e.Value;
        }

        public int IdOf(string kind, string name) => mIds.TryGetValue((kind, name), out var id) ? id
            : throw new Android.Content.Res.Resources.NotFoundException("no resource " + kind + "." + name);

        public string NameOf(int id) => mNames.TryGetValue(id, out var n) ? n.Name : "0x" + id.ToString("x8");

        public string LayoutFile(int id) => mNames.TryGetValue(id, out var n) && n.Kind == "Layout"
            ? Path.Combine(Folder, "layout", n.Name + ".xml") : throw new Android.Content.Res.Resources.NotFoundException("no layout 0x" + id.ToString("x8"));

        /// <summary>A value (string, color) for the id, from values-&lt;language&gt; before values.</summary>
        public string Value(int id, string tag, string language)
        {
            var name = tag + "/" + (mNames.TryGetValue(id, out var n) ? n.Name : throw new Android.Content.Res.Resources.NotFoundException("no " + tag + " 0x" + id.ToString("x8")));
            if (mValues.TryGetValue(("values-" + language, name), out var v) || mValues.TryGetValue(("values", name), out v)) return v;
            throw new Android.Content.Res.Resources.NotFoundException("no " + name);
        }

        /// <summary>Resolves a layout attribute: "@string/x" to its text, "@id/x" and "@drawable/x" to ids; a literal stays.</summary>
        public object Resolve(string value, string language)
        {
            var m = Regex.Match(value ?? "", @"^@\+?(\w+)/(.+)$");
            if (!m.Success) return value;
            var kind = char.ToUpperInvariant(m.Groups[1].Value[0]) + m.Groups[1].Value.Substring(1);
            var id = IdOf(kind, m.Groups[2].Value.Replace('.', '_'));
            return kind == "String" ? Value(id, "string", language) : id;
        }
    }
}
