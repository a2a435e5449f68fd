// Stands in for the Android views Xamarin.Forms.Platform.Android renders the pages into: the phone's screen text and taps reach the shown Xamarin.Forms elements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Emulator;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>One thing on the screen: its line in the screen text, the text a tap finds it by, what a tap does, what typing does.</summary>
    sealed class ScreenItem
    {
        public string Line, Text, Field;
        public Element Element;
        public Action Tap;
        public Action<string> Type;
    }

    /// <summary>What the activity shows: the open dialog, else the newest popup, else the main page.</summary>
    sealed class FormsView : global::Android.Views.View
    {
        readonly FormsAppCompatActivity mActivity;

        public FormsView(FormsAppCompatActivity activity) : base(activity) { mActivity = activity; }

        internal override void Describe(List<string> lines) => lines.AddRange(Items().Where(i => i.Line != null).Select(i => i.Line));

        internal override IEnumerable<global::Android.Views.View> ShownViews() =>
            new global::Android.Views.View[] { this }.Concat(Items().Where(i => i.Text != null || i.Type != null).Select(i => new ItemView(Context, i)));

        sealed class ItemView : global::Android.Views.View
        {
            readonly string mText;
            public ItemView(Context context, ScreenItem item) : base(context)
            {
                mText = item.Type != null && string.IsNullOrEmpty(item.Text) ? item.Field : item.Text;
                if (item.Tap != null) Click += (s, e) => item.Tap();
                // An entry takes the phone's keyboard: the next line of standard input.
                else if (item.Type != null) Click += (s, e) => { if (Console.In.ReadLine() is string line) item.Type(line); };
            }
            internal override string ShownText => mText;
        }

        internal List<ScreenItem> Items()
        {
            var items = new List<ScreenItem>();
            var dialog = mActivity.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                items.Add(new ScreenItem { Line = "## " + dialog.Title, Text = dialog.Title });
                if (!string.IsNullOrEmpty(dialog.Message)) items.Add(new ScreenItem { Line = dialog.Message, Text = dialog.Message });
                if (dialog.Placeholder != null)
                    items.Add(new ScreenItem { Line = "«" + (dialog.Text == "" ? dialog.Placeholder : dialog.Text) + "»", Field = dialog.Placeholder, Text = dialog.Text, Type = t => dialog.Text = t });
                foreach (var button in dialog.Buttons)
                    items.Add(new ScreenItem { Line = "[" + button + "]", Text = button, Tap = () => dialog.Answer(button) });
                return items;
            }
            var page = mActivity.Overlays.LastOrDefault() ?? mActivity.FormsApplication?.MainPage;
            if (page != null) DescribePage(page, null, items);
            return items;
        }

        void DescribePage(Page page, FlyoutPage flyout, List<ScreenItem> items)
        {
            // Only flyout, navigation and content pages are drawn; a TabbedPage or CarouselPage
            // shows nothing here, unlike with the real page renderers.
            switch (page)
            {
                case FlyoutPage f:
                    DescribePage(f.IsPresented ? f.Flyout : f.Detail, f, items);
                    return;
                case NavigationPage n:
                    var current = n.CurrentPage;
                    if (current == null) return;
                    if (NavigationPage.GetHasNavigationBar(current))
                    {
                        var back = n.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(current);
                        var button = back ? "<" : flyout != null ? "≡" : null;
                        var titleView = NavigationPage.GetTitleView(current);
                        items.Add(new ScreenItem
                        {
                            Line = ("# " + button + " " + (titleView == null ? current.Title : "")).Replace("  ", " ").TrimEnd(),
                            Text = button,
                            Tap = back ? () => n.PopAsync() : flyout != null ? () => flyout.IsPresented = true : null,
                        });
                        if (titleView != null) DescribeView(titleView, null, items);
                    }
                    DescribePage(current, flyout, items);
                    return;
                case ContentPage content:
                    DescribeView(content.Content, null, items);
                    return;
            }
        }

        /// <summary>What tapping the element does: its own or the nearest enclosing tap target's action, within its cell.</summary>
        static Action TapOf(Element element, Action row)
        {
            for (var e = element; e != null && !(e is Page) && !(e is Cell); e = e.Parent)
            {
                if (e is VisualElement v && (v.InputTransparent || !v.IsEnabled)) continue;
                if (e is Button button) return () => ((IButtonController)button).SendClicked();
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                    return () => tap.SendTapped(view);
            }
            return row;
        }

        void DescribeView(Element element, Action row, List<ScreenItem> items)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            switch (element)
            {
                case null:
                    return;
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrEmpty(text)) items.Add(new ScreenItem { Line = text, Text = text, Element = label, Tap = TapOf(label, row) });
                    foreach (var span in label.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                        if (span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer spanTap)
                            items.Add(new ScreenItem { Text = span.Text, Element = label, Tap = () => spanTap.SendTapped(label) });
                    return;
                case Button button:
                    items.Add(new ScreenItem { Line = "[" + button.Text + "]", Text = button.Text, Element = button, Tap = TapOf(button, row) });
                    return;
                case Image image:
                    // Only a FileImageSource shows; an image from a URI or a stream shows nothing,
                    // whereas the real image renderer loads it.
                    var file = (image.Source as FileImageSource)?.File;
                    if (file != null) items.Add(new ScreenItem { Line = "<" + file + ">", Text = file, Element = image, Tap = TapOf(image, row) });
                    return;
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? "";
                    var value = input is Entry entry ? entry.Text : (input as Editor)?.Text;
                    var shown = string.IsNullOrEmpty(value) ? placeholder : (input as Entry)?.IsPassword == true ? new string('•', value.Length) : value;
                    items.Add(new ScreenItem
                    {
                        Line = "«" + shown + "»", Text = value, Field = placeholder, Element = input,
                        Type = t => { if (input is Entry en) en.Text = t; else if (input is Editor ed) ed.Text = t; },
                    });
                    return;
                // A tap adds a Dialog for the picker to Dialogs, whereas the real picker renderer
                // opens an Android picker dialog.
                case Picker picker:
                    items.Add(new ScreenItem
                    {
                        Line = "[" + picker.Title + ": " + (picker.SelectedIndex < 0 ? "" : picker.Items[picker.SelectedIndex]) + " ▾]",
                        Text = picker.Title, Element = picker,
                        Tap = picker.IsEnabled ? () => mActivity.Dialogs.Add(new Dialog(mActivity, picker)) : null,
                    });
                    return;
                case WebView web:
                    WebViewRenderer.Of(web)?.Describe(items);
                    return;
                case ListView list:
                    DescribeHeader(list.HeaderElement, list.Header, items);
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    // Every row is described at once, with none of the real list renderer's
                    // scrolling or row recycling; cells other than ViewCell and TextCell, such as
                    // SwitchCell or EntryCell, show nothing.
                    for (var i = 0; i < cells.Count; i++)
                    {
                        var cell = cells[i];
                        var index = i;
                        Action tapRow = () => list.NotifyRowTapped(index, cell);
                        if (cell is ViewCell viewCell) DescribeView(viewCell.View, tapRow, items);
                        else if (cell is TextCell textCell)
                        {
                            items.Add(new ScreenItem { Line = textCell.Text, Text = textCell.Text, Element = textCell, Tap = tapRow });
                            if (!string.IsNullOrEmpty(textCell.Detail)) items.Add(new ScreenItem { Line = textCell.Detail, Text = textCell.Detail, Element = textCell, Tap = tapRow });
                        }
                    }
                    DescribeHeader(list.FooterElement, list.Footer, items);
                    return;
            }
            // Other views fall back to their logical children, so controls that have none, such as
            // Switch, Slider, CheckBox or DatePicker, show nothing and cannot be tapped, unlike
            // with the real renderers.
            foreach (var child in ((IElementController)element).LogicalChildren)
                DescribeView(child, row, items);
        }

        void DescribeHeader(Element element, object value, List<ScreenItem> items)
        {
            if (element != null) DescribeView(element, null, items);
            else if (value is string text) items.Add(new ScreenItem { Line = text, Text = text });
        }
    }

    /// <summary>
    /// The test side of the Forms screen on the stand-in phone. The phone's own calls work on it too:
    /// phone.Screen gives its text (one line per element: "# ≡ title", "[button]", "«entry»", "## dialog title"), and
    /// phone.Tap("text") taps the shown button, label, list row, toolbar item, dialog button or web page link by its text.
    /// </summary>
    public static class FormsScreen
    {
        static FormsView View(Phone phone) => (phone.TopActivity as FormsAppCompatActivity)?.Window.DecorView is global::Android.Views.ViewGroup decor
            ? FindView(decor) : null;

        static FormsView FindView(global::Android.Views.ViewGroup group)
        {
            for (var i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);
                if (child is FormsView view) return view;
                if (child is global::Android.Views.ViewGroup inner && FindView(inner) is FormsView found) return found;
            }
            return null;
        }

        static List<ScreenItem> Items(Phone phone) => View(phone)?.Items() ?? new List<ScreenItem>();

        /// <summary>The open alert, action sheet, prompt or picker list; null when none is open.</summary>
        public static Dialog Dialog => Phone.Current.Run(() => (Phone.Current.TopActivity as FormsAppCompatActivity)?.Dialogs.LastOrDefault());

        /// <summary>Types the text into the first shown entry (or the open prompt's, or a web page's input) whose text is field or whose placeholder begins with it.</summary>
        public static void Enter(string field, string text)
        {
            var phone = Phone.Current;
            phone.Run(() =>
            {
                var item = Items(phone).FirstOrDefault(i => i.Type != null && (i.Text == field || i.Field?.StartsWith(field, StringComparison.Ordinal) == true))
                    ?? throw new InvalidOperationException("no entry for '" + field + "' on this screen:\n" + phone.Screen);
                item.Type(text);
            });
        }

        /// <summary>The shown elements of type T (labels, entries, lists...), in screen order.</summary>
        public static IReadOnlyList<T> Shown<T>() where T : Element
        {
            var phone = Phone.Current;
            return phone.Run(() => Items(phone).Select(i => i.Element).OfType<T>().Distinct().ToList());
        }

        /// <summary>Waits until the condition (run on the UI thread) holds; fails with the screen after the timeout.</summary>
        public static void WaitUntil(Func<bool> condition, double seconds = 10)
        {
            var phone = Phone.Current;
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!phone.Run(condition))
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("still not there after " + seconds + " s; the screen:\n" + phone.Screen);
                Thread.Sleep(20);
            }
        }

        /// <summary>Waits until a line of the screen contains the text.</summary>
        public static void WaitFor(string text, double seconds = 10) => WaitUntil(() => Phone.Current.Screen.Contains(text), seconds);
    }
}
