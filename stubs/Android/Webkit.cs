// Stands in for Mono.Android's Android.Webkit.CookieManager: the web views' cookies, one jar per phone; and lets the Xamarin.Forms platform stand-in reach the phone's internals.
using System;
using System.Net;
using System.Runtime.CompilerServices;
using Android.Emulator;

[assembly: InternalsVisibleTo("Xamarin.Forms.Platform.Android")]

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public sealed class CookieManager : Java.Lang.Object
    {
        static readonly ConditionalWeakTable<Phone, CookieManager> Managers = new ConditionalWeakTable<Phone, CookieManager>();

        CookieContainer mJar = new CookieContainer();

        CookieManager() { }

        public static CookieManager Instance => Managers.GetValue(Phone.Current, _ => new CookieManager());

        /// <summary>Stores a Set-Cookie header value for the url.</summary>
        public void SetCookie(string url, string value)
        {
            lock (this) mJar.SetCookies(new Uri(url), value);
        }

        /// <summary>The Cookie header for the url, null when it has none.</summary>
        public string GetCookie(string url)
        {
            lock (this)
            {
                var header = mJar.GetCookieHeader(new Uri(url));
                return header == "" ? null : header;
            }
        }

        public bool HasCookies() { lock (this) return mJar.Count > 0; }

        public void RemoveAllCookies(IValueCallback callback)
        {
            lock (this) mJar = new CookieContainer();
            callback?.OnReceiveValue(null);
        }

        public void Flush() { }
    }
}
