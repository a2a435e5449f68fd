/*
 * Lets Xamarin.Forms views be built in a test process without a device. Start puts TestPlatform in
 * Device.PlatformServices, registers SystemResources with DependencyService and then sets
 * Application.Current with AppResources, so it must run before any view is created. Members that
 * need a real device throw NotSupportedException, and the others return fixed values.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidApp.Tests
{
    /// <summary>
    /// The least Xamarin.Forms needs to build a view outside a device: work runs at once on the
    /// calling thread, and the app's resources are loaded.
    /// </summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Every call returns a new, empty dictionary, so views are offered no system styles or
        /// resources.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class TestPlatform : IPlatformServices
    {
        static bool _started;

        public static void Start()
        {
            // Later calls return at once, so the services and Application.Current are set only on
            // the first call.
            if (_started) return;
            _started = true;
            Device.PlatformServices = new TestPlatform();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            Application.Current = new Application { Resources = new AppResources() };
        }

        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        /// <summary>
        /// Because the action has finished when this returns, a test can check its effects on the
        /// next line.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();
        /// <summary>
        /// Tickers, timers, streams, storage, links and quitting all throw, so a test that reaches
        /// them fails at once.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        /// <summary>
        /// Both hashes are the input itself, so two different strings never hash alike.
        /// </summary>
        public string GetHash(string input) => input;
        public string GetMD5Hash(string input) => input;
        /// <summary>
        /// Every named size, for any element type, is 14.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }
}
