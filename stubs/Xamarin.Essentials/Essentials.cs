// Stand-in for Xamarin.Essentials: the device services the client calls, kept on this machine (preferences in a file, opened links and shared text recorded, and handed to the phone's record).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Android.Emulator;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Imitates the Xamarin.Essentials device services on a desktop machine. Preferences live in a
    /// JSON file, while opened links, launched addresses, and shared or copied text are recorded in
    /// static lists or a field and passed to Phone.Current.HandOn when a phone is set. Haptic
    /// feedback always fails.
    /// </summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    /// <summary>The app's package version: the version of the assembly that holds the running app.</summary>
    public static class AppInfo
    {
        static Version AppVersion =>
            Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 1);

        public static string VersionString => $"{AppVersion.Major}.{AppVersion.Minor}.{Math.Max(AppVersion.Build, 0)}";
        public static string BuildString => $"{Math.Max(AppVersion.Revision, 0)}";
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public static class DeviceInfo
    {
        /// <summary>
        /// This is always Physical here, unlike Xamarin.Essentials, which reports Virtual on an
        /// emulator.
        /// </summary>
        public static DeviceType DeviceType => DeviceType.Physical;
    }

    /// <summary>The UI thread is the one Xamarin.Forms dispatches to.</summary>
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) =>
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            var done = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await funcTask();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }
    }

    /// <summary>Key/value settings in a file under the user's local application data folder.</summary>
    public static class Preferences
    {
        static readonly object Gate = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "xamarin.essentials.preferences.json");

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static string Get(string key, string defaultValue)
        {
            lock (Gate) return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (Gate)
            {
                var all = Load();
                all[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
            }
        }
    }

    public enum BrowserLaunchFlags { None = 0, PresentAsFormSheet = 4 }

    public class BrowserLaunchOptions
    {
        public System.Drawing.Color? PreferredControlColor { get; set; }
        public System.Drawing.Color? PreferredToolbarColor { get; set; }
        public BrowserLaunchFlags Flags { get; set; }
    }

    /// <summary>Links handed to the system browser, in order.</summary>
    public static class Browser
    {
        public static List<string> Opened { get; } = new List<string>();

        /// <summary>
        /// The options are ignored, no browser is shown, and the result is always true.
        /// </summary>
        public static Task<bool> OpenAsync(string uri, BrowserLaunchOptions options)
        {
            var address = new Uri(uri).AbsoluteUri;
            lock (Opened) Opened.Add(address);
            Phone.Current?.HandOn("VIEW " + address);
            return Task.FromResult(true);
        }
    }

    /// <summary>Addresses handed to other apps (mail, store, messenger), in order.</summary>
    public static class Launcher
    {
        public static List<Uri> Opened { get; } = new List<Uri>();

        /// <summary>
        /// Any absolute address counts as openable here, whereas Xamarin.Essentials asks the
        /// platform whether some app can handle it.
        /// </summary>
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri.IsAbsoluteUri);

        public static Task OpenAsync(Uri uri)
        {
            if (!uri.IsAbsoluteUri) throw new ArgumentException("Only absolute addresses can be opened", nameof(uri));
            lock (Opened) Opened.Add(uri);
            Phone.Current?.HandOn("VIEW " + uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    /// <summary>Texts handed to the share sheet, in order.</summary>
    public static class Share
    {
        public static List<string> Shared { get; } = new List<string>();

        public static Task RequestAsync(string text, string title)
        {
            lock (Shared) Shared.Add(text);
            Phone.Current?.HandOn("share " + text);
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        static string _text;

        public static Task SetTextAsync(string text)
        {
            _text = text;
            Phone.Current?.HandOn("clipboard " + text);
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(_text);
    }

    public enum HapticFeedbackType { Click, LongPress }

    public static class HapticFeedback
    {
        /// <summary>This machine has no vibration motor.</summary>
        public static void Perform(HapticFeedbackType type = HapticFeedbackType.Click) =>
            throw new FeatureNotSupportedException("Haptic feedback is not available on this device");
    }
}
