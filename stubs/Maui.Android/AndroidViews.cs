// Stands in for MAUI's Android handlers of the views the app shows (Android views that follow the MAUI views).
// The phone's screen so shows the page and a tap reaches the MAUI view; an Entry takes its text from the phone's
// keyboard: a tap on it reads the next input line.
using Android.Content;
using Android.Views;
using Android.Widget;
using View = Android.Views.View;

namespace Microsoft.Maui.Platform;

public static class AndroidViews
{
    public static View ToAndroidView(this IView view, Context context)
    {
        View platform;
        switch (view)
        {
            case Label label:
                var text = new TextView(context);
                Follow(label, () => text.Text = label.Text);
                platform = text;
                break;
            case Controls.Button button:
                platform = Tappable(new Android.Widget.Button(context), button, () => button.Text);
                break;
            case ImageButton image:
                platform = Tappable(new Android.Widget.Button(context), image, () => Path.GetFileNameWithoutExtension((image.Source as FileImageSource)?.File));
                break;
            case Entry entry:
                var field = new TextView(context);
                // A plain TextView stands in for MAUI's editable EditText: each tap reads one
                // console line into Entry.Text, which becomes null once input has ended.
                field.Click += (_, _) => entry.Text = Console.In.ReadLine();
                Follow(entry, () => field.Text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text);
                platform = field;
                break;
            case IWebView web when web.Handler?.PlatformView is MauiWebView page:
                var shown = new TextView(context);
                Follow((BindableObject)web, () => shown.Text = page.Text);
                page.ScriptRan += () => shown.Text = page.Text;
                platform = shown;
                break;
            case IContentView content:
                platform = Group(context, new[] { content.PresentedContent as IView });
                break;
            case ILayout layout:
                platform = Group(context, layout);
                break;
            default:
                platform = new View(context);
                break;
        }
        // Opacity 0 makes the view Gone here, so it takes no space; MAUI only sets an alpha of 0
        // and keeps the view laid out.
        if (view is VisualElement element)
            Follow(element, () => platform.Visibility = element.IsVisible && element.Opacity > 0 ? ViewStates.Visible : ViewStates.Gone);
        return platform;
    }

    static View Tappable(Android.Widget.Button platform, BindableObject view, Func<string?> text)
    {
        platform.Click += (_, _) => ((IButtonController)view).SendClicked();
        Follow(view, () => platform.Text = text());
        return platform;
    }

    static View Group(Context context, IEnumerable<IView?> children)
    {
        var group = new LinearLayout(context);
        foreach (var child in children.OfType<IView>())
            group.AddView(child.ToAndroidView(context));
        return group;
    }

    static void Follow(BindableObject view, Action update)
    {
        update();
        view.PropertyChanged += (_, _) => update();
    }
}
