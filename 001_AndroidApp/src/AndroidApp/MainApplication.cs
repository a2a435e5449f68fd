/*
 * Android application entry point. The runtime constructs it through the JNI handle constructor,
 * and it hands MAUI app setup to MauiProgram.CreateMauiApp.
 */
using Android.App;
using Android.Runtime;

namespace AndroidApp;

[Application]
public class MainApplication : MauiApplication
{
	public MainApplication(IntPtr handle, JniHandleOwnership ownership)
		: base(handle, ownership)
	{
	}

	protected override MauiApp CreateMauiApp()
    {
        return MauiProgram.CreateMauiApp();
    }

    private void OnAndroidUnhandledException(object sender, RaiseThrowableEventArgs e)
    {
    }
}
