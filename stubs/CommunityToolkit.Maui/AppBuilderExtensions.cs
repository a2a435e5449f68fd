// Stands in for CommunityToolkit.Maui's builder extension and its options (the package is not served).
namespace CommunityToolkit.Maui;

public class Options
{
    internal static bool ShouldEnableSnackbarOnWindows { get; private set; }

    public void SetShouldEnableSnackbarOnWindows(bool value) => ShouldEnableSnackbarOnWindows = value;
}

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder, Action<Options>? options = null)
    {
        options?.Invoke(new Options());
        return builder;
    }
}
