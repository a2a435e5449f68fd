// Stands in for Mono.Android's app model: Java.Lang/IO/Util basics, Android.App, Android.Content (intents, preferences, assets, resources), Android.OS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Emulator;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }
        public IntPtr Handle { get; }
        /// <summary>
        /// Dispose does nothing in this stub, unlike Mono.Android, where disposing releases the
        /// object's Java peer.
        /// </summary>
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    public interface ICharSequence { }

    public class String : Object, ICharSequence
    {
        readonly string mValue;
        public String(string value) { mValue = value; }
        public override string ToString() => mValue;
    }

    public class Exception : System.Exception { public Exception(string message) : base(message) { } }
    public class RuntimeException : Exception { public RuntimeException(string message) : base(message) { } }
    public class IllegalStateException : RuntimeException { public IllegalStateException(string message) : base(message) { } }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception { public IOException(string message) : base(message) { } }
    public class FileNotFoundException : IOException { public FileNotFoundException(string message) : base(message) { } }

    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path) { Path = path; }
        internal string Path { get; }
    }
}

namespace Java.Net { internal static class Placeholder { } }

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language) : this(language, "") { }
        public Locale(string language, string country) { Language = language.ToLowerInvariant(); Country = country.ToUpperInvariant(); }
        public string Language { get; }
        public string Country { get; }
        public override string ToString() => Country == "" ? Language : Language + "_" + Country;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object { }

    public interface IBinder { }
    internal sealed class Binder : Java.Lang.Object, IBinder { }

    public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Reads the level from Phone.Current settings, or 30 when there is no current phone,
            /// unlike Android, which reports the device's own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)(Phone.Current?.Settings.SdkLevel ?? 30);
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string mText;
        Uri(string text) { mText = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Scheme => mText.Contains(':') ? mText.Substring(0, mText.IndexOf(':')) : null;
        public override string ToString() => mText;
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5, SensorLandscape = 6, SensorPortrait = 7 }
}

namespace Android.Content
{
    public enum FileCreationMode { Private = 0, WorldReadable = 1, WorldWriteable = 2, Append = 0x8000 }

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000, ReorderToFront = 0x20000, ClearTop = 0x4000000, NewTask = 0x10000000, SingleTop = 0x20000000, NoHistory = 0x40000000
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException { public ActivityNotFoundException(string message) : base(message) { } }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        protected Context() { }
        protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual AssetManager Assets => new AssetManager(Phone.Current.AppFolder);
        public virtual Resources Resources => Phone.Current.Resources;
        public virtual Context ApplicationContext => Phone.Current.Application;
        public virtual string PackageName => Phone.Current.AppAssembly.GetName().Name.ToLowerInvariant();

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) =>
            new SharedPreferences(Path.Combine(Phone.Current.DataFolder, "shared_prefs", name + ".xml"));

        /// <summary>
        /// Gives null for every name except the input method service, unlike Android, which returns
        /// many system services.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) =>
            name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;

        public virtual void StartActivity(Intent intent) => Phone.Current.StartActivity(intent);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";

        /// <summary>
        /// The context is ignored and only the type is kept, unlike Android, which builds the
        /// component from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type) { ComponentType = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public Type ComponentType { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public string DataString => Data?.ToString();
        public ActivityFlags Flags { get; private set; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
        void Apply();
    }

    /// <summary>Preferences kept as Android keeps them: an XML map in shared_prefs/&lt;name&gt;.xml.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly string mFile;
        public SharedPreferences(string file) { mFile = file; }

        Dictionary<string, string> Load() => File.Exists(mFile)
            ? XDocument.Load(mFile).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
            : new Dictionary<string, string>();

        /// <summary>
        /// Rereads the file on every call, unlike Android, which serves reads from an in-memory
        /// copy.
        /// </summary>
        public string GetString(string key, string defValue) => Load().TryGetValue(key, out var v) ? v : defValue;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences mPrefs;
            readonly Dictionary<string, string> mChanges = new Dictionary<string, string>();
            public Editor(SharedPreferences prefs) { mPrefs = prefs; }

            public ISharedPreferencesEditor PutString(string key, string value) { mChanges[key] = value; return this; }

            public bool Commit()
            {
                var values = mPrefs.Load();
                foreach (var c in mChanges) values[c.Key] = c.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(mPrefs.mFile));
                new XDocument(new XElement("map", values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value)))).Save(mPrefs.mFile);
                // Always returns true, and a failed write throws here, unlike Android, where
                // Commit reports a failed write by returning false.
                return true;
            }

            /// <summary>
            /// Writes synchronously, unlike Android, where Apply updates memory at once and writes
            /// to disk in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.Content.Res
{
    public sealed class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }
    }

    public sealed class Resources : Java.Lang.Object
    {
        readonly Phone mPhone;
        internal Resources(Phone phone) { mPhone = phone; }

        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id) => mPhone.Res.Value(id, "string", Configuration.Locale?.Language);
        public Android.Graphics.Color GetColor(int id) => Android.Graphics.Color.ParseColor(mPhone.Res.Value(id, "color", Configuration.Locale?.Language));

        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics)
        {
            // Copies only the locale and ignores metrics, unlike Android, which applies the whole
            // configuration and the display metrics.
            if (config?.Locale != null) Configuration.Locale = config.Locale;
        }

        public class NotFoundException : Java.Lang.RuntimeException { public NotFoundException(string message) : base(message) { } }
    }

    /// <summary>The app's Assets/ folder.</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        readonly string mRoot;
        internal AssetManager(string appFolder) { mRoot = Path.Combine(appFolder, "Assets"); }

        string PathOf(string name) => Path.Combine(mRoot, name.Replace('/', Path.DirectorySeparatorChar));

        public string[] List(string path) => Directory.Exists(PathOf(path))
            ? Directory.EnumerateFileSystemEntries(PathOf(path)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray()
            : new string[0];

        public Stream Open(string fileName) => File.Exists(PathOf(fileName)) ? File.OpenRead(PathOf(fileName))
            : throw new Java.IO.FileNotFoundException(fileName);

        /// <summary>
        /// StartOffset is always 0 and the length is the whole file, unlike Android, where an
        /// asset's descriptor points at an offset inside the package file.
        /// </summary>
        public AssetFileDescriptor OpenFd(string fileName) => File.Exists(PathOf(fileName))
            ? new AssetFileDescriptor(new Java.IO.FileDescriptor(PathOf(fileName)), 0, new FileInfo(PathOf(fileName)).Length)
            : throw new Java.IO.FileNotFoundException(fileName);
    }

    public sealed class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fd, long start, long length) { FileDescriptor = fd; StartOffset = start; Length = length; }
        public Java.IO.FileDescriptor FileDescriptor { get; }
        public long StartOffset { get; }
        public long Length { get; }
        /// <summary>
        /// Does nothing in this stub, unlike Android, where Close releases the descriptor.
        /// </summary>
        public void Close() { }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application() { }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual void OnCreate() { }
    }

    public partial class Activity : ContextWrapper
    {
        enum State { New, Created, Resumed, Paused, Stopped, Destroyed }
        State mState;
        string mTitle;
        Window mWindow;

        public Activity() { }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal bool NoHistory { get; private set; }
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public Window Window => mWindow ??= new Window(this);
        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public string Title
        {
            get => mTitle;
            set { mTitle = value; OnTitleChanged(value); }
        }

        internal virtual void OnTitleChanged(string title) { }

        internal void Attach(Intent intent, ActivityAttribute attribute)
        {
            Intent = intent;
            NoHistory = attribute.NoHistory || intent.Flags.HasFlag(ActivityFlags.NoHistory);
            mTitle = attribute.Label?.StartsWith("@") == true ? Phone.Current.Res.Resolve(attribute.Label, Resources.Configuration.Locale?.Language) as string : attribute.Label;
        }

        public void SetContentView(int layoutResID)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.Content);
        }

        public void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public virtual void Finish()
        {
            IsFinishing = true;
            Phone.Current.Finish(this);
        }

        public virtual void OnBackPressed() => Finish();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        internal void PerformCreate()
        {
            // Always passes null, so saved state never arrives, unlike Android, which passes the
            // saved bundle when an activity is re-created.
            OnCreate(null);
            mState = State.Created;
            OnStart();
            OnPostCreate(null);
            PerformResume();
        }

        internal void PerformResume()
        {
            if (mState == State.Resumed || mState == State.Destroyed) return;
            mState = State.Resumed;
            OnResume();
        }

        internal void PerformPause()
        {
            if (mState != State.Resumed) return;
            mState = State.Paused;
            OnPause();
        }

        internal void PerformStop()
        {
            PerformPause();
            if (mState != State.Paused) return;
            mState = State.Stopped;
            OnStop();
        }

        internal void PerformRestart()
        {
            if (mState == State.Stopped)
            {
                OnRestart();
                OnStart();
            }
            PerformResume();
        }

        internal void PerformDestroy()
        {
            // Moves straight to Destroyed and calls only OnDestroy, even for a resumed activity.
            // Android instead always pauses and stops an activity before destroying it.
            mState = State.Destroyed;
            OnDestroy();
        }
    }
}
