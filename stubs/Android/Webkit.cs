// Stands in for Mono.Android's Android.Webkit.CookieManager: the web views' cookies, one jar per phone, those with an
// expiry kept in the phone's data folder as a phone keeps them across restarts; and lets the Xamarin.Forms platform stand-in reach the phone's internals.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;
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

        record SavedCookie(string Name, string Value, string Path, string Domain, DateTime Expires, bool Secure, bool HttpOnly);

        readonly string mFile;
        CookieContainer mJar = new CookieContainer();

        /// <summary>A phone's start: the cookies with an expiry come back from its data folder; session cookies are gone.</summary>
        CookieManager(Phone phone)
        {
            mFile = Path.Combine(phone.DataFolder, "app_webview", "cookies.json");
            if (!File.Exists(mFile)) return;
            foreach (var c in JsonSerializer.Deserialize<SavedCookie[]>(File.ReadAllText(mFile)))
                mJar.Add(new Cookie(c.Name, c.Value, c.Path, c.Domain) { Expires = c.Expires, Secure = c.Secure, HttpOnly = c.HttpOnly });
        }

        public static CookieManager Instance => Managers.GetValue(Phone.Current, phone => new CookieManager(phone));

        /// <summary>Stores a Set-Cookie header value for the url.</summary>
        public void SetCookie(string url, string value)
        {
            lock (this) mJar.SetCookies(new Uri(url), value);
            Flush();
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
            Flush();
            callback?.OnReceiveValue(null);
        }

        /// <summary>Writes the cookies that have an expiry to the data folder.</summary>
        public void Flush()
        {
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(mFile));
                File.WriteAllText(mFile, JsonSerializer.Serialize(mJar.GetAllCookies().Where(c => c.Expires != DateTime.MinValue && !c.Expired)
                    .Select(c => new SavedCookie(c.Name, c.Value, c.Path, c.Domain, c.Expires, c.Secure, c.HttpOnly))));
            }
        }
    }
}
