// Stands in for CommunityToolkit.Maui's popups (the package is not served): a Popup shown as a dialog until it closes.
using Microsoft.Maui.Platform;

namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    readonly TaskCompletionSource<object?> closed = new();
    Action? dismiss;

    public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

    internal Task<object?> Open(Page page)
    {
        Parent = page;
        PopupExtensions.open.Add(this);
        dismiss = MauiDialog.Show(this);
        return closed.Task;
    }

    public void Close(object? result = null)
    {
        dismiss?.Invoke();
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
    public static Task<object?> ShowPopupAsync(this Page page, Popup popup) => popup.Open(page);
}
