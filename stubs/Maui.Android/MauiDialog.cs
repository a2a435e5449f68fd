// Stands in for an Android dialog window that MAUI libraries show over the current activity.
using Android.Emulator;

namespace Microsoft.Maui.Platform;

public static class MauiDialog
{
    /// <summary>Shows the view over the top activity; the returned action dismisses it.</summary>
    public static Action Show(IView content)
    {
        var activity = (MauiAppCompatActivity)Phone.Current.TopActivity;
        var view = content.ToAndroidView(activity);
        activity.Dialogs.AddView(view);
        return () => activity.Dialogs.RemoveView(view);
    }
}
