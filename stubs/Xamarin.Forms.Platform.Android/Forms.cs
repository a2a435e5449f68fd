// Stands in for Xamarin.Forms.Platform.Android's Forms.Init and the platform services Xamarin.Forms asks for on Android.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Emulator;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            var phone = Phone.Current;
            // Xamarin.Android's runtime points HOME at the app's files folder, so the personal folders of
            // System.Environment (Documents, local application data) are the app's own and always there.
            var files = Path.Combine(phone.DataFolder, "files");
            Environment.SetEnvironmentVariable("HOME", files);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Directory.CreateDirectory(Path.Combine(files, "Documents"));
            Directory.CreateDirectory(Path.Combine(files, ".local", "share"));

            Device.PlatformServices = new Platform.Android.AndroidPlatformServices(phone);
            Device.Info = new Platform.Android.AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            // The idiom is always Phone in this stub, whereas the real Forms.Init picks Tablet on
            // a device whose smallest screen width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        readonly Phone mPhone;

        public AndroidPlatformServices(Phone phone) { mPhone = phone; }

        public bool IsInvokeRequired => !mPhone.IsUiThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, whereas the real service reads the night-mode bits of the
        /// system configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Post(mPhone, action);

        /// <summary>Posts to the phone's UI thread; a phone that is off runs nothing more.</summary>
        internal static bool Post(Phone phone, Action action)
        {
            try
            {
                phone.Post(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public Ticker CreateTicker() => new AndroidTicker(mPhone);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>Android's text sizes in sp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken) : null;
        }

        /// <summary>
        /// This stub throws, whereas the real service returns a wrapper around the app's isolated
        /// storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on this platform");

        public void OpenUriAction(Uri uri) => mPhone.Application.StartActivity(
            new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri)).AddFlags(ActivityFlags.NewTask));

        /// <summary>Runs the callback on the UI thread after each interval while it answers true; a manual device clock runs it on AdvanceTime.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback()) Schedule();
            }
            void Schedule()
            {
                if (mPhone.Settings.ManualClock) mPhone.Schedule(interval, Tick);
                else
                {
                    Timer timer = null;
                    timer = new Timer(_ => { timer.Dispose(); Post(mPhone, Tick); }, null, interval, Timeout.InfiniteTimeSpan);
                }
            }
            Schedule();
        }

        public void QuitApplication() => throw new NotSupportedException("an Android app does not quit itself");

        /// <summary>
        /// This stub gives a fixed height of 40, and a width of 100 under an infinite width
        /// constraint, whereas the real platform measures the view's native renderer.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 100 : widthConstraint, 40));
    }

    /// <summary>Animation frames: every 16 ms on the UI thread while an animation runs.</summary>
    sealed class AndroidTicker : Ticker
    {
        readonly Phone mPhone;
        Timer mTimer;

        public AndroidTicker(Phone phone) { mPhone = phone; }

        protected override void EnableTimer() => mTimer = new Timer(_ =>
        {
            if (!AndroidPlatformServices.Post(mPhone, () => SendSignals(-1))) DisableTimer();
        }, null, 0, 16);

        protected override void DisableTimer()
        {
            mTimer?.Dispose();
            mTimer = null;
        }
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        readonly global::Android.Util.DisplayMetrics mMetrics;

        public AndroidDeviceInfo(global::Android.Util.DisplayMetrics metrics) { mMetrics = metrics; }

        public override Size PixelScreenSize => new Size(mMetrics.WidthPixels, mMetrics.HeightPixels);
        public override Size ScaledScreenSize => new Size(mMetrics.WidthPixels / mMetrics.Density, mMetrics.HeightPixels / mMetrics.Density);
        public override double ScalingFactor => mMetrics.Density;
    }

    /// <summary>The system resources Application reads: the platform's Device.Styles are not used by the apps here.</summary>
    sealed class ResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Always empty in this stub, whereas the real provider fills the dictionary with the
        /// Device.Styles text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
