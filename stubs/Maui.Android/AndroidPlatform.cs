// Stands in for MAUI's Android platform services: main-thread dispatcher, preferences, device info.
// The dispatcher is the phone's UI thread and preferences live in SharedPreferences; MAUI's setters for these services
// are internal, so they are set by reflection.
using System.Globalization;
using System.Reflection;
using Android.Content;
using Android.Emulator;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Platform;

static class AndroidPlatform
{
    public static void Init(Context context)
    {
        var phone = Phone.Current;
        var dispatcher = new PhoneDispatcher(phone);
        DispatcherProvider.SetCurrent(dispatcher);
        SetInternal(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => phone.IsUiThread), (Action<Action>)phone.Post);
        SetInternal(typeof(Preferences), "SetDefault", new SharedPreferencesStore(context));
        SetInternal(typeof(DeviceInfo), "SetCurrent", new AndroidDeviceInfo());
    }

    static void SetInternal(Type type, string method, params object[] args) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, args);
}

sealed class PhoneDispatcher(Phone phone) : IDispatcher, IDispatcherProvider
{
    public bool IsDispatchRequired => !phone.IsUiThread;

    public IDispatcher? GetForCurrentThread() => phone.IsUiThread ? this : null;

    public bool Dispatch(Action action)
    {
        phone.Post(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Timer? timer = null;
        timer = new Timer(_ => { timer!.Dispose(); phone.Post(action); }, null, delay, Timeout.InfiniteTimeSpan);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new PhoneTimer(this);

    sealed class PhoneTimer(PhoneDispatcher dispatcher) : IDispatcherTimer
    {
        Timer? timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(_ => dispatcher.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        void OnTick()
        {
            if (timer == null) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}

/// <summary>MAUI's preferences as Android keeps them: a SharedPreferences file per shared name.</summary>
sealed class SharedPreferencesStore(Context context) : IPreferences
{
    ISharedPreferences Open(string? sharedName) => context.GetSharedPreferences(
        sharedName ?? context.PackageName + ".microsoft.maui.essentials.preferences", FileCreationMode.Private);

    public bool ContainsKey(string key, string? sharedName = null) => Open(sharedName).GetString(key, null) != null;

    /// <summary>
    /// Remove throws here, and Clear below throws too, whereas MAUI deletes the key or empties the
    /// SharedPreferences file.
    /// </summary>
    public void Remove(string key, string? sharedName = null) => throw new NotSupportedException();

    public void Clear(string? sharedName = null) => throw new NotSupportedException();

    /// <summary>
    /// Every value is saved as an invariant-culture string, and a null one as an empty string,
    /// whereas MAUI writes bools, ints, longs and floats in their own types and removes the key on
    /// null.
    /// </summary>
    public void Set<T>(string key, T value, string? sharedName = null) =>
        Open(sharedName).Edit().PutString(key, Convert.ToString(value, CultureInfo.InvariantCulture)).Apply();

    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        Open(sharedName).GetString(key, null) is string value
            ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
            : defaultValue;
}

sealed class AndroidDeviceInfo : IDeviceInfo
{
    /// <summary>
    /// Model, maker, name and DeviceType are fixed values here, unlike MAUI, which reads them from
    /// the device.
    /// </summary>
    public string Model => "Stand-in phone";
    public string Manufacturer => "Stand-in";
    public string Name => "phone";
    public string VersionString => Version.ToString();
    public Version Version => new((int)Android.OS.Build.VERSION.SdkInt, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}
