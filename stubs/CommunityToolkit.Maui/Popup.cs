// Stands in for CommunityToolkit.Maui's popups (the package is not served): a Popup shown over a page until it closes.
namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    readonly TaskCompletionSource<object?> closed = new();

    public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

    internal Task<object?> Closed => closed.Task;

    public void Close(object? result = null)
    {
        PopupExtensions.open.Remove(this);
        closed.TrySetResult(result);
    }
}

public static class PopupExtensions
{
    internal static readonly List<Popup> open = new();

    /// <summary>The popups on the screen, the newest last.</summary>
    public static IReadOnlyList<Popup> OpenPopups => open;

    /// <summary>Shows the popup over the page; the task ends when the popup closes.</summary>
    public static Task<object?> ShowPopupAsync(this Page page, Popup popup)
    {
        popup.Parent = page;
        open.Add(popup);
        return popup.Closed;
    }
}
