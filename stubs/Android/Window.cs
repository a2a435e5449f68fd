// Stands in for Mono.Android's window decor calls (system bar colours, insets controller, WindowCompat) and window focus.
using System;
using Android.Emulator;

namespace Android.Views
{
    public sealed partial class Window
    {
        public Android.Graphics.Color NavigationBarColor { get; private set; }
        internal bool DecorFitsSystemWindows { get; set; } = true;

        public void SetNavigationBarColor(Android.Graphics.Color color) => NavigationBarColor = color;

        /// <summary>From API 30 on.</summary>
        public IWindowInsetsController InsetsController => (Phone.Current?.Settings.SdkLevel ?? 30) >= 30 ? mInsetsController : null;

        readonly WindowInsetsController mInsetsController = new WindowInsetsController();
    }

    public interface IWindowInsetsController
    {
        void Hide(int types);
        int SystemBarsBehavior { get; set; }
    }

    internal sealed class WindowInsetsController : Java.Lang.Object, IWindowInsetsController
    {
        public int HiddenTypes { get; private set; }
        /// <summary>
        /// Only records the types in HiddenTypes; on Android the controller actually hides those
        /// bars.
        /// </summary>
        public void Hide(int types) => HiddenTypes |= types;
        public int SystemBarsBehavior { get; set; }
    }

    public sealed class WindowInsets : Java.Lang.Object
    {
        public static class Type
        {
            public static int StatusBars() => 1;
            public static int NavigationBars() => 2;
        }
    }

    public enum WindowInsetsControllerBehavior { ShowBarsBySwipe = 1, ShowTransientBarsBySwipe = 2 }
}

namespace Android.Graphics
{
    public partial struct Color
    {
        public static Color Transparent => new Color(0);
    }
}

namespace Android.App
{
    public partial class Activity
    {
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
    }
}

namespace AndroidX.Core.View
{
    public static class WindowCompat
    {
        /// <summary>
        /// Only stores the flag; AndroidX's call also changes the window's decor layout.
        /// </summary>
        public static void SetDecorFitsSystemWindows(Android.Views.Window window, bool decorFitsSystemWindows) =>
            window.DecorFitsSystemWindows = decorFitsSystemWindows;
    }
}
