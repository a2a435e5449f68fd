// Stands in for MAUI's Android activity: creates the app's window, joins web views to their handler, forwards pause and resume.
using Android.OS;
using Android.Widget;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui.Platform;

namespace Microsoft.Maui;

public class MauiAppCompatActivity : Android.Support.V7.App.AppCompatActivity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        var app = MauiApplication.Current;
        var context = new MauiContext(app.Services);
        var screen = new FrameLayout(this);
        screen.AddView(pageLayer = new FrameLayout(this));
        screen.AddView(Dialogs = new FrameLayout(this));
        SetContentView(screen);
        var window = app.Application.CreateWindow(new ActivationState(context));
        foreach (var webView in ((IVisualTreeElement)window).GetVisualTreeDescendants().OfType<IWebView>())
        {
            var handler = new WebViewHandler();
            handler.SetMauiContext(context);
            webView.Handler = handler;
        }
        pageLayer.AddView(window.Content!.ToAndroidView(this));
        window.Created();
    }

    FrameLayout pageLayer = null!;

    /// <summary>The dialogs shown over the window's page.</summary>
    internal FrameLayout Dialogs { get; private set; } = null!;

    protected override void OnResume()
    {
        base.OnResume();
        Invoke<AndroidLifecycle.OnResume>(nameof(AndroidLifecycle.OnResume), del => del(this));
        // The phone has no focus of its own: the window has it while the activity is resumed.
        OnWindowFocusChanged(true);
    }

    protected override void OnPause()
    {
        OnWindowFocusChanged(false);
        base.OnPause();
        Invoke<AndroidLifecycle.OnPause>(nameof(AndroidLifecycle.OnPause), del => del(this));
    }

    static void Invoke<TDelegate>(string eventName, Action<TDelegate> action) where TDelegate : Delegate =>
        MauiApplication.Current.Services.GetRequiredService<ILifecycleEventService>().InvokeEvents(eventName, action);
}
