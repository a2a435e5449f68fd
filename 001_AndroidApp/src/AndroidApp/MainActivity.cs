/*
 * Sets up the Android launcher activity to run full screen with the system bars hidden. Immersive
 * mode is applied in OnCreate and again each time the window regains focus, because the bars can
 * come back while focus is away. Android 11+ uses the insets controller; older versions use the
 * deprecated system UI visibility flags.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.Core.View;

namespace AndroidApp;

/// <summary>
/// SingleTop reuses an instance already at the top of the stack. The listed configuration changes,
/// such as rotation, UI mode or density, are handled without recreating the activity, so OnCreate
/// does not rerun for them.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode= LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        Window.AddFlags(WindowManagerFlags.Fullscreen);

        EnableImmersive(this);
    }

    public override void OnWindowFocusChanged(bool hasFocus)
    {
        base.OnWindowFocusChanged(hasFocus);
        if (hasFocus)
            EnableImmersive(this);
    }

    private static void EnableImmersive(Android.App.Activity activity)
    {
        var window = activity.Window;
        if (Build.VERSION.SdkInt >= BuildVersionCodes.R) // Android 11+
        {
            // Enable edge-to-edge so transparent bars don't leave default black space
            WindowCompat.SetDecorFitsSystemWindows(window, false);
            window.SetStatusBarColor(Android.Graphics.Color.Transparent);
            window.SetNavigationBarColor(Android.Graphics.Color.Transparent);

            var controller = window.InsetsController;
            if (controller != null)
            {
                controller.Hide(WindowInsets.Type.StatusBars() | WindowInsets.Type.NavigationBars());
                // The bars stay hidden, but a swipe from the screen edge shows them for a short
                // time over the content.
                controller.SystemBarsBehavior = (int)WindowInsetsControllerBehavior.ShowTransientBarsBySwipe;
            }
        }
        else
        {
#pragma warning disable CS0618 // Type or member is obsolete
            var flags = (StatusBarVisibility)(
                SystemUiFlags.HideNavigation |
                SystemUiFlags.Fullscreen |
                SystemUiFlags.ImmersiveSticky);
            window.DecorView.SystemUiVisibility = flags;
#pragma warning restore CS0618 // Type or member is obsolete
        }
    }
}
