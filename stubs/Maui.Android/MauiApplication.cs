// Stands in for MAUI's Android application class: builds the MauiApp on the phone and sets up MAUI's platform services.
using Android.Runtime;
using Microsoft.Maui.Platform;

namespace Microsoft.Maui;

public abstract class MauiApplication : Android.App.Application
{
    protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
    {
        Current = this;
    }

    public static MauiApplication Current { get; private set; } = null!;

    public IServiceProvider Services { get; protected set; } = null!;

    public IApplication Application { get; protected set; } = null!;

    protected abstract MauiApp CreateMauiApp();

    public override void OnCreate()
    {
        AndroidPlatform.Init(this);
        Services = CreateMauiApp().Services;
        Application = Services.GetRequiredService<IApplication>();
        base.OnCreate();
    }
}
