using Android.Webkit;
using AndroidApp.PlatformDepended;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidApp.Droid.CookieCleaner))]
namespace AndroidApp.Droid
{
    /// <summary>
    /// Forgets the cookies of every web view of the app.
    /// </summary>
    public class CookieCleaner : ICookieCleaner
    {
        public void ClearCookies()
        {
            CookieManager.Instance.RemoveAllCookies(null);
            CookieManager.Instance.Flush();
        }
    }
}
