// Stands in for MAUI's Android lifecycle events: AddAndroid and the activity's pause and resume.
namespace Microsoft.Maui.LifecycleEvents;

public interface IAndroidLifecycleBuilder : ILifecycleBuilder
{
}

/// <summary>
/// Only OnPause and OnResume exist here; MAUI's AndroidLifecycle also declares OnCreate, OnStart,
/// OnStop, OnDestroy and more.
/// </summary>
public static class AndroidLifecycle
{
    public delegate void OnPause(Android.App.Activity activity);
    public delegate void OnResume(Android.App.Activity activity);
}

public static class AndroidLifecycleExtensions
{
    public static ILifecycleBuilder AddAndroid(this ILifecycleBuilder builder, Action<IAndroidLifecycleBuilder> configureDelegate)
    {
        configureDelegate?.Invoke(new AndroidLifecycleBuilder(builder));
        return builder;
    }

    public static IAndroidLifecycleBuilder OnPause(this IAndroidLifecycleBuilder lifecycle, AndroidLifecycle.OnPause del) =>
        Add(lifecycle, nameof(AndroidLifecycle.OnPause), del);

    public static IAndroidLifecycleBuilder OnResume(this IAndroidLifecycleBuilder lifecycle, AndroidLifecycle.OnResume del) =>
        Add(lifecycle, nameof(AndroidLifecycle.OnResume), del);

    static IAndroidLifecycleBuilder Add<TDelegate>(IAndroidLifecycleBuilder lifecycle, string eventName, TDelegate del) where TDelegate : Delegate
    {
        lifecycle.AddEvent(eventName, del);
        return lifecycle;
    }

    sealed class AndroidLifecycleBuilder(ILifecycleBuilder builder) : IAndroidLifecycleBuilder
    {
        public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate => builder.AddEvent(eventName, action);
    }
}
