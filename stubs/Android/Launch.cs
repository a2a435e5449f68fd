// Stands in for Mono.Android's activity launch settings ([Activity] LaunchMode, ConfigurationChanges) and Android.Runtime's throwable event.
using System;

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges
    {
        /// <summary>
        /// Only these flags exist here; Android also has others, such as KeyboardHidden (0x20) and
        /// Locale (0x4).
        /// </summary>
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000
    }
}

namespace Android.App
{
    public sealed partial class ActivityAttribute
    {
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }
}

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }
}
