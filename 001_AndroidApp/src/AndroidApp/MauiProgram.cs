/*
 * Builds the MAUI app with App as its root, the Community Toolkit and two bundled fonts. It also
 * wires Android pause and resume events to MainPage's static notifiers, so the hosted web page
 * learns when the app is minimized or brought back.
 */
using CommunityToolkit.Maui;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.LifecycleEvents;

namespace AndroidApp;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureLifecycleEvents(lifecycle =>
            {
                lifecycle.AddAndroid(android =>
                {
                    android.OnPause(activity =>
                    {
                        MainPage.NotifyAppMinimized();
                    });

                    android.OnResume(activity =>
                    {
                        MainPage.NotifyAppActivated();
                    });
                });
            })
            .UseMauiCommunityToolkit(options => {
                options.SetShouldEnableSnackbarOnWindows(true);
            })
            .ConfigureFonts(fonts =>
            {
                // The second argument is the alias that XAML and styles use to refer to each font
                // file.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        return builder.Build();
    }
}
