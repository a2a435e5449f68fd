// Stands in for Mono.Android's views and widgets: View trees inflated from the app's layout XML, text, images, lists, the orientation sensor listener.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Emulator;
using Android.Runtime;
using Android.Util;

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    /// <summary>The attributes of one element of a layout file.</summary>
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        public readonly Dictionary<string, string> Values;
        public XmlAttributeSet(XElement e) { Values = e.Attributes().Where(a => !a.IsNamespaceDeclaration).ToDictionary(a => a.Name.LocalName, a => a.Value); }
        /// <summary>
        /// The namespace is ignored, and attributes match by local name alone; on Android the
        /// namespace must match as well.
        /// </summary>
        public string GetAttributeValue(string namespaceUri, string name) => Values.TryGetValue(name, out var v) ? v : null;
    }

    public sealed class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed values for a 720x1280 screen at density 2 (xhdpi); on Android they come
        /// from the device.
        /// </summary>
        public float Density { get; set; } = 2f;
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public static class TypedValue
    {
        /// <summary>
        /// Here Sp is scaled by Density, and Pt, In and Mm come back unchanged; Android scales Sp
        /// by ScaledDensity and the last three by the screen's xdpi.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Dip || unit == ComplexUnitType.Sp ? value * metrics.Density : value;
    }
}

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public partial struct Color
    {
        public Color(int argb) { ToArgb = argb; }
        public int ToArgb { get; }
        public static Color ParseColor(string colorString)
        {
            // Unlike Android, this accepts any number of leading '#' or none, hex of any length
            // and no color names such as "red"; Android takes only #RRGGBB, #AARRGGBB or a known
            // name and throws IllegalArgumentException otherwise.
            var hex = colorString.TrimStart('#');
            var value = Convert.ToUInt32(hex, 16);
            return new Color((int)(hex.Length == 6 ? value | 0xff000000 : value));
        }
    }
}

namespace Android.Hardware
{
    public enum SensorDelay { Fastest = 0, Game = 1, Ui = 2, Normal = 3 }
}

namespace Android.Text
{
    public enum SpanTypes { InclusiveExclusive = 17, InclusiveInclusive = 18, ExclusiveExclusive = 33, ExclusiveInclusive = 34 }

    public class SpannableStringBuilder : Java.Lang.Object, Java.Lang.ICharSequence
    {
        readonly System.Text.StringBuilder mText = new System.Text.StringBuilder();
        internal readonly List<(Java.Lang.Object What, int Start, int End)> Spans = new List<(Java.Lang.Object, int, int)>();

        public SpannableStringBuilder Append(string text) { mText.Append(text); return this; }
        public int Length() => mText.Length;

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            // Android throws IndexOutOfBoundsException here instead, with a different message when
            // start is negative or after end.
            if (start < 0 || end > mText.Length || start > end) throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") ends beyond length " + mText.Length);
            if (start == end && flags == SpanTypes.ExclusiveExclusive)
            {
                Console.Error.WriteLine("SPAN_EXCLUSIVE_EXCLUSIVE spans cannot have a zero length");
                return;
            }
            // The flags are not kept, so no span ever grows; on Android a span with an inclusive
            // end that reaches the end of the text also covers text appended later.
            Spans.Add((what, start, end));
        }

        public override string ToString() => mText.ToString();
    }
}

namespace Android.Text.Style
{
    public class StyleSpan : Java.Lang.Object
    {
        public StyleSpan(Android.Graphics.TypefaceStyle style) { Style = style; }
        public Android.Graphics.TypefaceStyle Style { get; }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        /// <summary>The stand-in phone shows no soft keyboard, so there is never one to hide.</summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 0x400, KeepScreenOn = 0x80, DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }

    [Flags]
    public enum SystemUiFlags { Visible = 0, LowProfile = 1, HideNavigation = 2, Fullscreen = 4, LayoutHideNavigation = 0x200, LayoutFullscreen = 0x400, Immersive = 0x800, ImmersiveSticky = 0x1000 }

    [Flags]
    public enum StatusBarVisibility { Visible = 0, Hidden = 1 }

    public class View : Java.Lang.Object
    {
        IOnClickListener mClickListener;

        public View(Context context) { Context = context; }
        /// <summary>
        /// The attributes are ignored here; LayoutInflater applies them through Apply after
        /// construction, whereas Android views read them in this constructor.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public interface IOnClickListener { void OnClick(View v); }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public bool Activated { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public Android.OS.IBinder WindowToken { get; } = new Android.OS.Binder();
        internal Dictionary<string, string> LayoutAttributes { get; set; } = new Dictionary<string, string>();

        public event EventHandler Click;

        public void SetOnClickListener(IOnClickListener l) => mClickListener = l;

        public bool PerformClick()
        {
            // Here the Click event and the listener are kept apart and both run; in
            // Xamarin.Android the Click event is itself an OnClickListener, so each replaces the
            // other.
            if (Click == null && mClickListener == null) return false;
            mClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Empty here, since these views hold no focus.
        /// </summary>
        public void ClearFocus() { }

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>Reads the layout attributes the stand-in views know.</summary>
        internal virtual void Apply(XmlAttributeSet attrs, Func<string, object> resolve)
        {
            LayoutAttributes = attrs.Values;
            if (attrs.Values.TryGetValue("id", out var id)) Id = (int)resolve(id);
            if (attrs.Values.TryGetValue("visibility", out var v)) Visibility = Enum.Parse<ViewStates>(v, true);
        }

        /// <summary>The text this view shows, if any (for taps and the screen dump).</summary>
        internal virtual string ShownText => null;

        /// <summary>This view and its shown descendants, in screen order.</summary>
        internal virtual IEnumerable<View> ShownViews()
        {
            if (Visibility == ViewStates.Visible) yield return this;
        }

        internal virtual void Describe(List<string> lines)
        {
            if (Visibility == ViewStates.Visible && !string.IsNullOrEmpty(ShownText)) lines.Add(ShownText);
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> mChildren = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => mChildren.Count;
        public View GetChildAt(int index) => mChildren[index];
        public int IndexOfChild(View child) => mChildren.IndexOf(child);
        public bool ClipChildren { get; private set; } = true;
        public void SetClipChildren(bool clipChildren) => ClipChildren = clipChildren;

        public virtual void AddView(View child)
        {
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent.");
            child.Parent = this;
            mChildren.Add(child);
        }

        public virtual void RemoveView(View view)
        {
            if (mChildren.Remove(view)) view.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var c in mChildren) c.Parent = null;
            mChildren.Clear();
        }

        internal override View Find(int id) => base.Find(id) ?? mChildren.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        /// <summary>The children the screen shows; a pager or drawer shows only some.</summary>
        internal virtual IEnumerable<View> ShownChildren => mChildren;

        internal override IEnumerable<View> ShownViews() =>
            Visibility != ViewStates.Visible ? Enumerable.Empty<View>() : new View[] { this }.Concat(ShownChildren.SelectMany(c => c.ShownViews()));

        internal override void Describe(List<string> lines)
        {
            if (Visibility != ViewStates.Visible) return;
            base.Describe(lines);
            foreach (var c in ShownChildren) c.Describe(lines);
        }
    }

    public sealed partial class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new Android.Widget.FrameLayout(context);
            Content = new Android.Widget.FrameLayout(context);
            ((ViewGroup)DecorView).AddView(Content);
        }

        public View DecorView { get; }
        internal ViewGroup Content { get; }
        public WindowManagerFlags Flags { get; private set; }
        public Android.Graphics.Color StatusBarColor { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        /// <summary>
        /// The color is stored whatever the flags are; Android colors the status bar only when
        /// DrawsSystemBarBackgrounds is set and the translucent status flag is not.
        /// </summary>
        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context mContext;
        internal LayoutInflater(Context context) { mContext = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Builds the views of Resources/layout/&lt;name&gt;.xml; with attachToRoot they go into root, which is returned.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(XDocument.Load(Phone.Current.Res.LayoutFile(resource)).Root);
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        View Build(XElement e)
        {
            var attrs = new XmlAttributeSet(e);
            var type = ViewType(e.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, mContext, attrs);
            var language = mContext.Resources.Configuration.Locale?.Language;
            view.Apply(attrs, value => Phone.Current.Res.Resolve(value, language));
            foreach (var child in e.Elements())
                ((ViewGroup)view).AddView(Build(child));
            return view;
        }

        /// <summary>"TextView" is Android.Widget.TextView; a dotted name ("android.support.v4.widget.DrawerLayout",
        /// an app's own view) names its class, in any case.</summary>
        static Type ViewType(string name)
        {
            var names = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name };
            var assemblies = new[] { typeof(View).Assembly, Phone.Current.AppAssembly };
            return names.SelectMany(n => assemblies.Select(a => a.GetType(n, false, true))).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("Binary XML file: Error inflating class " + name);
        }
    }

    public abstract class OrientationEventListener : Java.Lang.Object
    {
        public const int OrientationUnknown = -1;

        protected OrientationEventListener(Context context) : this(context, Android.Hardware.SensorDelay.Normal) { }
        protected OrientationEventListener(Context context, Android.Hardware.SensorDelay rate) { }

        public abstract void OnOrientationChanged(int orientation);

        public virtual void Enable() => Phone.Current.Enable(this);
        public virtual void Disable() => Phone.Current.Disable(this);
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

    public class TextView : View
    {
        Java.Lang.ICharSequence mFormatted;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public string Text
        {
            get => mFormatted?.ToString() ?? "";
            set => mFormatted = value == null ? null : new Java.Lang.String(value);
        }

        public Java.Lang.ICharSequence TextFormatted => mFormatted;

        /// <summary>
        /// The buffer type is ignored and the text is kept as given; for those types Android copies
        /// it into a spannable or editable buffer.
        /// </summary>
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => mFormatted = text;

        internal override void Apply(XmlAttributeSet attrs, Func<string, object> resolve)
        {
            base.Apply(attrs, resolve);
            if (attrs.Values.TryGetValue("text", out var text)) Text = (string)resolve(text);
        }

        internal override string ShownText => Text;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override string ShownText => "[" + Text + "]";
    }

    public class ImageView : View
    {
        int mImage;

        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetImageResource(int resId) => mImage = resId;

        internal override void Apply(XmlAttributeSet attrs, Func<string, object> resolve)
        {
            base.Apply(attrs, resolve);
            if (attrs.Values.TryGetValue("src", out var src)) mImage = (int)resolve(src);
        }

        internal override string ShownText => mImage == 0 ? null : "<" + Phone.Current.Res.NameOf(mImage) + ">";
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public interface IListAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public bool PerformItemClick(View view, int position)
        {
            if (ItemClick == null) return false;
            // The row's id is taken as its position; Android's call takes the id as a separate
            // argument, usually the adapter's GetItemId.
            ItemClick(this, new ItemClickEventArgs(this, view, position, position));
            return true;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    /// <summary>Shows one row per adapter item; in a choice mode the checked row is activated.</summary>
    public class ListView : AdapterView
    {
        IListAdapter mAdapter;

        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ChoiceMode ChoiceMode { get; set; }
        public int CheckedItemPosition { get; private set; } = -1;

        public IListAdapter Adapter
        {
            get => mAdapter;
            set
            {
                if (mAdapter is BaseAdapter old) old.Changed -= Fill;
                mAdapter = value;
                if (mAdapter is BaseAdapter adapter) adapter.Changed += Fill;
                Fill();
            }
        }

        void Fill()
        {
            RemoveAllViews();
            // Every row is created anew, with no convertView, on each fill; Android's ListView
            // creates only the rows on screen and recycles them.
            for (var i = 0; i < (mAdapter?.Count ?? 0); i++) AddView(mAdapter.GetView(i, null, this));
            MarkChecked();
        }

        public void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None) return;
            // Multiple keeps only one checked position here; in Multiple mode Android checks each
            // row separately and reports CheckedItemPosition only in Single.
            if (value) CheckedItemPosition = position;
            else if (CheckedItemPosition == position) CheckedItemPosition = -1;
            MarkChecked();
        }

        void MarkChecked()
        {
            for (var i = 0; i < ChildCount; i++) GetChildAt(i).Activated = i == CheckedItemPosition;
        }

        internal override void Describe(List<string> lines)
        {
            if (Visibility != ViewStates.Visible) return;
            foreach (var row in ShownChildren)
            {
                var texts = new List<string>();
                row.Describe(texts);
                lines.Add((row.Activated ? "* " : "") + string.Join(" ", texts));
            }
        }
    }
}
